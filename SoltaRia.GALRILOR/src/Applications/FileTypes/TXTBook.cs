/*
 * Book type for plain text files that reports ISBN extraction as always possible and shows a txt
 * icon by default.
 */
using System;
using System.Windows;

namespace SoltaRia.GALRILOR.Applications.FileTypes
{
    public class TXTBook : ScanBook
    {
        public TXTBook(object view, string file, long size)
            : base(view, file, size)
        { }

        public override void ExtractISBNFileContentMethod()
        {
            // The text service searches this book first, then the base ScanBook step runs.
            TXTService.ExtractISBN(this);
            base.ExtractISBNFileContentMethod();
        }

        public override bool CanExtractISBNFileContent()
        {
            return true;
        }

        public override Uri DefaultImage
        {
            get
            {
                return new Uri("/SoltaRia.GALRILOR;component/Resources/Images/txt32.png", UriKind.Relative);
            }
        }
    }
}
