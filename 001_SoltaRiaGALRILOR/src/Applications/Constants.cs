using System;
using System.IO;

namespace SoltaRia.GALRILOR.Applications
{
    /// <summary>
    /// Paths of the external tools the PDF and DjVu readers run. On Windows they are shipped beside
    /// the program; on Linux the PDF tools are Debian's poppler-utils, whose pdfinfo prints the same
    /// "Label:   value" lines. pdftotext fits only without a page limit (full-text search), and ddjvu
    /// writes PNM, which the page renderer cannot open, so the DjVu tool stays the shipped one.
    /// </summary>
    public static class Constants
    {
        private static readonly bool IsLinux = Environment.OSVersion.Platform == PlatformID.Unix;

        public static readonly string APDF_PATH = IsLinux ? "/usr/bin/pdftotext" : Tool("pdftotext.exe");

        public static readonly string APDFINFO_PATH = IsLinux ? "/usr/bin/pdfinfo" : Tool("pdfinfo.exe");

        public static readonly string ADJVU_PATH = Tool("ddjvu.exe");

        public const string CONVERT_32_LOGO_URI = "/SoltaRia.GALRILOR;component/Resources/Images/convert32.png";

        private static string Tool(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tools", name);
        }
    }
}
