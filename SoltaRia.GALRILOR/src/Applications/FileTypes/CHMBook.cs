/*
 * Represents a CHM help file in the scan pipeline. Each extraction override hands the book to
 * CHMService, which writes the Thumb, LargeImage or ISBN results straight onto it. Every Can...
 * check answers true, so all three steps are offered.
 */
using System;
using System.Data.SqlServerCe;
using System.Windows;
using System.Windows.Controls;
using RelatedObjects.Storage;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Scan.GUI;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.Scan.Interfaces;
using SoltaRia.GALRILOR.Domain.POCO;
using SoltaRia.GALRILOR.Domain.Services;
using SoltaRia.GALRILOR.Domain.UnitOfWork;
using SoltaRia.GALRILOR.Resources;
namespace SoltaRia.GALRILOR.Applications.FileTypes
{
public class CHMBook : ScanBook
{
        public CHMBook(object view, string file, long size) : base(view, file, size)
        {
        }
        public override void ExtractThumbMethod()
        {
            CHMService.ExtractThumb(this);
        }
        public override bool CanExtractThumb()
        {
            return true;
        }
        public override void ExtractISBNFileContentMethod()
        {
            // Passing true makes CHMService read the .hhk and .html entries instead of the .hhc
            // tables of contents, and the base ISBN step runs after that call returns.
            CHMService.ExtractISBN(this, true);
            base.ExtractISBNFileContentMethod();
        }
        public override bool CanExtractISBNFileContent()
        {
            return true;
        }
        public override void ExtractCoverMethod( int pagenumber)
        {
            CHMService.ExtractCover(this);
        }
        public override bool CanExtractCover(int pagenumber)
        {
            return true;
        }

        public override Uri DefaultImage
        {
            get { return new Uri(@"/Assets/Scan/FileType/chm.jpg", UriKind.Relative); }
        }
}
}
