/*
 * Connects a PDF file in the scan list to PDFService. The thumbnail, ISBN, metadata and cover each
 * come from one PDFService call on this book. The three CanExtract overrides return true to switch
 * on those steps for PDF files.
 */
using System;

namespace SoltaRia.GALRILOR.Applications.FileTypes
{
    /// <summary>
    /// PDF book: metadata from the PDF info tool, ISBN from the text tool, thumbnail and cover from
    /// a rendered page.
    /// </summary>
    public class PDFBook : ScanBook
    {
        public PDFBook(object view, string file, long size)
            : base(view, file, size)
        {
        }

        public override bool CanExtractThumb()
        {
            return true;
        }

        public override void ExtractThumbMethod()
        {
            PDFService.ExtractThumb(this);
        }

        public override bool CanExtractISBNFileContent()
        {
            return true;
        }

        public override void ExtractISBNFileContentMethod()
        {
            // The PDF search runs before the inherited ISBN step.
            PDFService.ExtractISBN(this);
            base.ExtractISBNFileContentMethod();
        }

        public override void ExtractCoverMethod(int pagenumber)
        {
            // Any page number the caller gives is passed to RenderPage unchecked, and the result
            // replaces FrontCover.
            this.FrontCover = PDFService.RenderPage(this.FullPath, pagenumber, 96);
        }

        public override bool CanExtractMetaData()
        {
            return true;
        }

        public override void ExtractMetaDataMethod()
        {
            PDFService.ExtractMetaData(this);
            // The inherited metadata step follows what PDFService set on this book.
            base.ExtractMetaDataMethod();
        }

        public override Uri DefaultImage
        {
            // A new relative Uri is built on each read.
            get { return new Uri(@"/Assets/Scan/FileType/pdf.jpg", UriKind.Relative); }
        }
    }
}
