using System;
using System.Windows;

namespace SoltaRia.GALRILOR.Applications
{
    /// <summary>
    /// For finding out the data format
    /// </summary>
    public static class DataFormats
    {
        /// <summary>
        /// Get the data format of the string
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string GetDataFormat(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return System.Windows.DataFormats.Text;
            }
            // Only the start is checked, so RTF after leading whitespace is reported as Text; the
            // comparison is culture-sensitive.
            if (text.StartsWith(@"{\rtf"))
            {
                return System.Windows.DataFormats.Rtf;
            }

            // A leading <Section element is treated as flow-document XAML.
            if (text.StartsWith(@"<Section"))
            {
                return System.Windows.DataFormats.Xaml;
            }

            return System.Windows.DataFormats.Text;
        }
    }
}
