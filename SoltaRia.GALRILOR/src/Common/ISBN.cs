using System.Linq;
using System.Text.RegularExpressions;

namespace SoltaRia.Common
{
    /// <summary>
    /// ISBN checks and conversions. ISBNs are handled as plain digits (with X as the ISBN-10 check
    /// digit); an ISBN-13 starts with 978 or 979, and only 978 has an ISBN-10 form.
    /// </summary>
    public static class ISBN
    {
        // An ISBN-13 or ISBN-10 written with optional single hyphens or spaces, not part of a
        // longer number.
        private static readonly Regex IsbnInText = new Regex(
            @"(?<![\dXx]-?)(?:97[89](?:[- ]?\d){10}|\d(?:[- ]?\d){8}[- ]?[\dXx])(?!-?[\dXx])",
            RegexOptions.Compiled);

        public static bool CheckISBN10(string isbn)
        {
            if (isbn == null || isbn.Length != 10)
            {
                return false;
            }
            var sum = 0;
            for (var i = 0; i < 10; i++)
            {
                var c = isbn[i];
                int digit;
                if (c >= '0' && c <= '9')
                {
                    digit = c - '0';
                }
                else if (i == 9 && (c == 'X' || c == 'x'))
                {
                    digit = 10;
                }
                else
                {
                    return false;
                }
                sum += digit * (10 - i);
            }
            return sum % 11 == 0;
        }

        public static bool CheckISBN13(string isbn)
        {
            if (isbn == null || isbn.Length != 13 || !isbn.All(c => c >= '0' && c <= '9')
                || !(isbn.StartsWith("978") || isbn.StartsWith("979")))
            {
                return false;
            }
            return CheckDigit13(isbn) == isbn[12];
        }

        /// <summary>
        /// Returns the ISBN-13 of a valid ISBN-10, otherwise an empty string.
        /// </summary>
        public static string ConvertISBN10ToISBN13(string isbn10)
        {
            if (!CheckISBN10(isbn10))
            {
                return string.Empty;
            }
            var body = "978" + isbn10.Substring(0, 9);
            return body + CheckDigit13(body);
        }

        /// <summary>
        /// Returns the ISBN-10 of a valid 978 ISBN-13, otherwise an empty string.
        /// </summary>
        public static string ConvertISBN13ToISBN10(string isbn13)
        {
            if (!CheckISBN13(isbn13) || !isbn13.StartsWith("978"))
            {
                return string.Empty;
            }
            var body = isbn13.Substring(3, 9);
            var sum = 0;
            for (var i = 0; i < 9; i++)
            {
                sum += (body[i] - '0') * (10 - i);
            }
            var check = (11 - sum % 11) % 11;
            return body + (check == 10 ? "X" : check.ToString());
        }

        /// <summary>
        /// Returns the first valid ISBN-13 written in the text; with convertISBN10, a valid ISBN-10
        /// met first is returned in its ISBN-13 form. Empty string when none is found.
        /// </summary>
        public static string GetISBN13fromText(string text, bool convertISBN10)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            foreach (Match match in IsbnInText.Matches(text))
            {
                var isbn = match.Value.Replace("-", string.Empty).Replace(" ", string.Empty).ToUpperInvariant();
                if (CheckISBN13(isbn))
                {
                    return isbn;
                }
                if (convertISBN10 && CheckISBN10(isbn))
                {
                    return ConvertISBN10ToISBN13(isbn);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the ISBN-13 found in a file name (an ISBN-10 there is converted).
        /// </summary>
        public static string GetISBNfromFileName(string fileName)
        {
            return GetISBN13fromText(fileName, true);
        }

        private static char CheckDigit13(string isbn)
        {
            var sum = 0;
            for (var i = 0; i < 12; i++)
            {
                sum += (isbn[i] - '0') * (i % 2 == 0 ? 1 : 3);
            }
            return (char)('0' + (10 - sum % 10) % 10);
        }
    }
}
