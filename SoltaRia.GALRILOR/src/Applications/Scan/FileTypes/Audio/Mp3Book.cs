/*
 * Presents an MP3 file as a book marked with the Audible binding and delegates tag reading to
 * Mp3Service. The thumb, cover and metadata overrides set one flag each, while ExtractDataMethod
 * lets the user settings choose. ISBN extraction from file content is reported as unavailable.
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
using SoltaRia.GALRILOR.Resources;
using Application = System.Windows.Application;

namespace SoltaRia.GALRILOR.Applications.Scan.FileTypes.Audio
{
public class Mp3Book : ScanBook
{
        public Mp3Book(object view, string file, long size) : base(view, file, size)
        {
                Binding = Format.Audible.ToString();
        }
        public override void ExtractThumbMethod()
        {
            // Only the thumb flag is set, yet Mp3Service copies the title, authors, year, genres
            // and comment from the tag on every call, so this also refreshes those fields.
            Mp3Service.ExtractMetaData(false, true, false, false, this, SettingService.ThumbHeight);
        }
        public override bool CanExtractThumb()
        {
            return true;
        }
        public override bool CanExtractISBNFileContent()
        {
            return false;
        }
        /// <summary>
        /// The page number is ignored, and the cover is always the first embedded picture.
        /// </summary>
        public override void ExtractCoverMethod(int pagenumber)
        {
            Mp3Service.ExtractMetaData(false, false, true, false, this, SettingService.ThumbHeight);
        }
        public override void ExtractMetaDataMethod()
        {
            Mp3Service.ExtractMetaData(false, false, false, true, this, SettingService.ThumbHeight);
            base.ExtractMetaDataMethod();
        }
        public override bool CanExtractMetaData()
        {
            return true;
        }
        public override void ExtractDataMethod()
        {
            Mp3Service.ExtractMetaData(SettingService, this);
            base.ExtractDataMethod();
        }
        public override bool CanExtractData()
        {
            return true;
        }

        public override Uri DefaultImage
        {
            get { return new Uri(@"/Assets/Scan/FileType/mp3.jpg", UriKind.Relative); }
        }
    }
}
