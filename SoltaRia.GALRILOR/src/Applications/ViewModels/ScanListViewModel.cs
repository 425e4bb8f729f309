using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using SoltaRia.GALRILOR.Applications.FileTypes;
using SoltaRia.GALRILOR.Applications.Scan.FileTypes.Audio;
using SoltaRia.GALRILOR.Applications.Scan.FileTypes.DJVU;
using SoltaRia.GALRILOR.Applications.Services;

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    /// <summary>
    /// Makes scan items of book files and reads them.
    /// </summary>
    public static class ScanListViewModel
    {
        /// <summary>
        /// The reader of the file's format, chosen by its extension; a file of another format gets an
        /// item without a reader, which keeps only its name and an ISBN written in it.
        /// </summary>
        public static IScanBook CreateScanBook(CompositionContainer container, IEntityService entityService, object view, string path, long size)
        {
            switch ((Path.GetExtension(path) ?? string.Empty).ToLowerInvariant())
            {
                case ".epub":
                    return new EPUBBook(view, path, size);
                case ".fb2":
                    return new FB2Book(view, path, size);
                case ".pdf":
                    return new PDFBook(view, path, size);
                case ".djvu":
                    return new DJVUBook(view, path, size);
                case ".mobi":
                    return new MOBIBook(view, path, size);
                case ".lrf":
                    return new LRFBook(view, path, size);
                case ".chm":
                    return new CHMBook(view, path, size);
                case ".txt":
                    return new TXTBook(view, path, size);
                case ".mp3":
                    return new Mp3Book(view, path, size);
                default:
                    return new OtherBook(view, path, size);
            }
        }

        /// <summary>
        /// Runs the reading steps the settings switch on; the first ISBN found is selected unless
        /// one is selected already.
        /// </summary>
        public static void ParseBook(IUserSettingsService settingsService, IScanBook book)
        {
            var scanBook = (ScanBook)book;
            if (settingsService.ExtractISBNFileName)
            {
                scanBook.AddISBN13FromString(scanBook.Name);
            }
            if (scanBook.CanExtractData())
            {
                // The format reads every step the settings switch on in one pass.
                scanBook.ExtractDataMethod();
            }
            else
            {
                if (settingsService.ExtractISBNFileContent && scanBook.CanExtractISBNFileContent())
                {
                    scanBook.ExtractISBNFileContentMethod();
                }
                if (settingsService.ExtractMetaData && scanBook.CanExtractMetaData())
                {
                    scanBook.ExtractMetaDataMethod();
                }
                if (settingsService.ExtractThumb && scanBook.CanExtractThumb())
                {
                    scanBook.ExtractThumbMethod();
                }
                if (settingsService.ExtractCover && scanBook.CanExtractCover(0))
                {
                    scanBook.ExtractCoverMethod(0);
                }
            }
            if (string.IsNullOrEmpty(scanBook.SelectedISBN13) && scanBook.ListISBN13.Any())
            {
                scanBook.ISBN13 = scanBook.ListISBN13.First();
                scanBook.SelectedISBN13 = scanBook.ISBN13;
            }
        }

        private class OtherBook : ScanBook
        {
            public OtherBook(object view, string file, long size)
                : base(view, file, size)
            {
            }

            public override Uri DefaultImage
            {
                get { return null; }
            }
        }
    }
}
