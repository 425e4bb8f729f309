namespace SoltaRia.GALRILOR.Applications
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text cut to the given length (the size of the column it goes to); null stays null.
        /// </summary>
        public static string ValidateString(this string text, int length)
        {
            return text != null && text.Length > length ? text.Substring(0, length) : text;
        }
    }
}
