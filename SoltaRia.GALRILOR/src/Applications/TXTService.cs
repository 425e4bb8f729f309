using System;
using System.IO;
using SoltaRia.GALRILOR.Applications.FileTypes;

namespace SoltaRia.GALRILOR.Applications
{
    /// <summary>
    /// Finds ISBNs in text: the content of a text file or the text other readers pull from a book.
    /// </summary>
    public static class TXTService
    {
        public static void ExtractISBN(TXTBook scanbook)
        {
            try
            {
                ExtractISBN(File.ReadAllText(scanbook.FullPath), scanbook);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Adds the ISBN of each line that holds one (as ISBN-13) to the book's list.
        /// </summary>
        public static void ExtractISBN(string text, ScanBook scanbook)
        {
            foreach (var line in (text ?? string.Empty).Split('\n'))
            {
                scanbook.AddISBN13FromString(line);
            }
        }

        /// <summary>
        /// The first ISBN written in the text as ISBN-13, or an empty string.
        /// </summary>
        public static string ExtractISBN13(string text)
        {
            return ISBN.GetISBN13fromText(text, true);
        }
    }
}
