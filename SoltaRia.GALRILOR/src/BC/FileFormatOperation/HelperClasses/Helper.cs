using System.Text.RegularExpressions;

namespace SoltaRia.GALRILOR.BC.FileFormatOperation.HelperClasses
{
    public static class Helper
    {
        /// <summary>
        /// Collapses runs of white space to one space and trims the ends; null stays null.
        /// </summary>
        public static string RemoveSpaces(string text)
        {
            return text == null ? null : Regex.Replace(text, @"\s+", " ").Trim();
        }
    }
}
