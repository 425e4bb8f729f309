/*
 * Handles DjVu files by having DJVUService run an external renderer. The thumb is taken from page
 * one and the cover from a requested page.
 */
using System;
using System.Data.SqlServerCe;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Scan.GUI;
using SoltaRia.GALRILOR.Applications.Scan.Interfaces;

namespace SoltaRia.GALRILOR.Applications.Scan.FileTypes.DJVU
{
    public class DJVUBook : ScanBook
    {
        public DJVUBook(object view, string file, long size) : base(view, file, size)
        {
        }
        public override void ExtractThumbMethod()
        {
            DJVUService.ExtractThumb(this);
        }
        public override bool CanExtractThumb()
        {
            return true;
        }

        public override Uri DefaultImage
        {
            get { return new Uri(@"/Assets/Scan/FileType/djvu.jpg", UriKind.Relative); }
        }
        public override void ExtractCoverMethod(int pagenumber)
        {
            // The page number is zero-based here, since RenderPage adds one. RenderPage returns an
            // empty string when rendering fails, so LargeImage changes only for an existing file.
            var imagePath = DJVUService.RenderPage(FullPath, pagenumber);
            if (!string.IsNullOrEmpty(imagePath) && System.IO.File.Exists(imagePath))
            {
                LargeImage = imagePath;
            }
        }
        public override bool CanExtractCover(int pagenumber)
        {
            return true;
        }
    }
}
