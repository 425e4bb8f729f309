using System.Collections.Generic;

namespace SoltaRia.GALRILOR.Applications
{
    /// <summary>
    /// Language names for what the readers find: a Russian language name (FictionBook files) or an
    /// ISBN-13, whose registration group after 978 names the language area.
    /// </summary>
    public static class Language
    {
        private static readonly Dictionary<string, string> Names = new Dictionary<string, string>
        {
            { "Английский", "English" },
            { "Немецкий", "German" },
            { "Русский", "Russian" },
            { "Французский", "French" },
            { "0", "English" },
            { "1", "English" },
            { "2", "French" },
            { "3", "German" },
            { "4", "Japanese" },
            { "5", "Russian" },
            { "7", "Chinese" }
        };

        /// <summary>
        /// The English language name, or an empty string when unknown.
        /// </summary>
        public static string GetLanguage(string value)
        {
            if (value != null && value.Length == 13 && value.StartsWith("978"))
            {
                value = value.Substring(3, 1);
            }
            string name;
            return value != null && Names.TryGetValue(value, out name) ? name : string.Empty;
        }
    }
}
