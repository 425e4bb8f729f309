using System;
using System.IO;

namespace SoltaRia.GALRILOR.Applications
{
    /// <summary>
    /// Paths of the external tools the PDF and DjVu readers run, shipped in Tools beside the program on
    /// Windows. On Linux pdfinfo is Debian's (poppler-utils), which prints the same "Label:   value"
    /// lines; pdftotext and ddjvu are the stand-ins of stubs/Tools, which hand on to Debian's tools.
    /// </summary>
    public static class Constants
    {
        private static readonly bool IsLinux = Environment.OSVersion.Platform == PlatformID.Unix;

        public static readonly string APDF_PATH = Tool(IsLinux ? "pdftotext" : "pdftotext.exe");

        public static readonly string APDFINFO_PATH = IsLinux ? "/usr/bin/pdfinfo" : Tool("pdfinfo.exe");

        public static readonly string ADJVU_PATH = Tool(IsLinux ? "ddjvu" : "ddjvu.exe");

        public const string CONVERT_32_LOGO_URI = "/SoltaRia.GALRILOR;component/Resources/Images/convert32.png";

        private static string Tool(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tools", name);
        }
    }
}
