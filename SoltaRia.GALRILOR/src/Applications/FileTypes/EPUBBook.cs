/*
 * Routes EPUB extraction requests to EPUBService. Each single-purpose override passes one true
 * flag, in a position that differs per operation, along with the book and the configured thumb
 * height. ExtractDataMethod instead hands over the settings service itself, so the user's settings
 * choose what is pulled in one pass. The ISBN, metadata and data overrides call the base step
 * after the EPUBService call returns.
 */
using System;
using System.Data.SqlServerCe;
using System.Windows;
using System.Windows.Controls;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Scan.GUI;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.Scan.Interfaces;
using SoltaRia.GALRILOR.Domain.POCO;
using SoltaRia.GALRILOR.Domain.Services;
using SoltaRia.GALRILOR.Domain.UnitOfWork;
using System.Windows.Resources;
using Application = System.Windows.Application;

namespace SoltaRia.GALRILOR.Applications.FileTypes
{
    public class EPUBBook : ScanBook
{
        public EPUBBook(object view, string file, long size) : base(view, file, size)
        {
        }
        public override void ExtractThumbMethod()
        {
            EPUBService.ExtractMetaData(false, true, false, false, this, SettingService.ThumbHeight);
        }
        public override bool CanExtractThumb()
        {
            return true;
        }
        public override void ExtractISBNFileContentMethod()
        {
            EPUBService.ExtractMetaData(true, false, false, false, this, SettingService.ThumbHeight);
            base.ExtractISBNFileContentMethod();
        }
        public override bool CanExtractISBNFileContent()
        {
            return true;
        }
        /// <summary>
        /// The page number is not passed on, so the cover comes from the same call whatever page is
        /// asked for. CanExtractCover is not overridden here, so whether this step is offered
        /// depends on ScanBook.
        /// </summary>
        public override void ExtractCoverMethod(int pagenumber)
        {
            EPUBService.ExtractMetaData(false, false, true, false, this, SettingService.ThumbHeight);
        }
        public override void ExtractMetaDataMethod()
        {
            EPUBService.ExtractMetaData(false, false, false, true, this, SettingService.ThumbHeight);
            base.ExtractMetaDataMethod();
        }
        public override bool CanExtractMetaData()
        {
            return true;
        }
        public override void ExtractDataMethod()
        {
            EPUBService.ExtractMetaData(SettingService, this);
            base.ExtractDataMethod();
        }
        public override bool CanExtractData()
        {
            return true;
        }

        public override Uri DefaultImage
        {
            get { return new Uri(@"/Assets/Scan/FileType/epub.png", UriKind.Relative); }
        }
    }
}
