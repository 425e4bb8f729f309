/*
 * Forwards each call unchanged to SoltaRia.Common.ISBN, so results and the handling of invalid or
 * null input are those of that class.
 */
namespace SoltaRia.GALRILOR.Applications
{
    /// <summary>
    /// SoltaRia.Common.ISBN as seen from files of this namespace that do not import SoltaRia.Common.
    /// </summary>
    public static class ISBN
    {
        public static bool CheckISBN10(string isbn) => SoltaRia.Common.ISBN.CheckISBN10(isbn);

        public static bool CheckISBN13(string isbn) => SoltaRia.Common.ISBN.CheckISBN13(isbn);

        public static string ConvertISBN10ToISBN13(string isbn10) => SoltaRia.Common.ISBN.ConvertISBN10ToISBN13(isbn10);

        public static string ConvertISBN13ToISBN10(string isbn13) => SoltaRia.Common.ISBN.ConvertISBN13ToISBN10(isbn13);

        /// <summary>
        /// AEMImport passes true here and then derives the ISBN-10 from the result with
        /// ConvertISBN13ToISBN10.
        /// </summary>
        public static string GetISBN13fromText(string text, bool convertISBN10) => SoltaRia.Common.ISBN.GetISBN13fromText(text, convertISBN10);

        public static string GetISBNfromFileName(string fileName) => SoltaRia.Common.ISBN.GetISBNfromFileName(fileName);
    }
}
