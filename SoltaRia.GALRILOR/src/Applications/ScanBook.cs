using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Domain;

namespace SoltaRia.GALRILOR.Applications
{
    /// <summary>
    /// An item of a scan list.
    /// </summary>
    public interface IScanBook
    {
    }

    /// <summary>
    /// A book file being read. Each format overrides the steps it supports and calls the base step
    /// after its own, which selects the first ISBN found when none is selected yet.
    /// </summary>
    public abstract class ScanBook : IBaseBookInfo, IScanBook
    {
        private string selectedISBN13;

        protected ScanBook(object view, string file, long size)
        {
            this.FullPath = file;
            this.Size = size;
        }

        /// <summary>
        /// Raised when the ISBN chosen for the book changes.
        /// </summary>
        public event Action SelectedISBN13Changed;

        protected IUserSettingsService SettingService
        {
            get { return ApplicationController.Container.GetExportedValue<IUserSettingsService>(); }
        }

        public string FullPath { get; }

        public long Size { get; }

        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(this.FullPath); }
        }

        public string Extension
        {
            get { return Path.GetExtension(this.FullPath); }
        }

        public string MD5 { get; set; }

        public Book UpdateBook { get; set; }

        public ObservableCollection<string> ListISBN13 { get; } = new ObservableCollection<string>();

        public string ISBN13 { get; set; }

        public string SelectedISBN13
        {
            get { return this.selectedISBN13; }
            set
            {
                this.selectedISBN13 = value;
                this.SelectedISBN13Changed?.Invoke();
            }
        }

        public string ISBN10 { get; set; }
        public string Title { get; set; }
        public string Publisher { get; set; }
        public string Series { get; set; }
        public string NumberOfPages { get; set; }
        public string Rating { get; set; }
        public string Description { get; set; }
        public string TOC { get; set; }
        public string Edition { get; set; }
        public string DetailUrl { get; set; }
        public string Length { get; set; }
        public string Height { get; set; }
        public string Width { get; set; }
        public string Binding { get; set; }
        public string FormatedPrice { get; set; }
        public string Language { get; set; }
        public string PublicationDate { get; set; }
        public string Weight { get; set; }

        public byte[] Thumb { get; set; }

        /// <summary>
        /// Path of the cover image file.
        /// </summary>
        public string LargeImage { get; set; }

        public string BackImage { get; set; }

        /// <summary>
        /// A cover rendered from a page, not yet saved to a file.
        /// </summary>
        public Bitmap FrontCover { get; set; }

        public List<AmazonHelper.BaseAuthorInfo> Authors { get; } = new List<AmazonHelper.BaseAuthorInfo>();

        public List<string> Genres { get; } = new List<string>();

        public List<string> Tags { get; } = new List<string>();

        /// <summary>
        /// Image shown for the file while it has no thumbnail.
        /// </summary>
        public abstract Uri DefaultImage { get; }

        public virtual bool CanExtractThumb()
        {
            return false;
        }

        public virtual void ExtractThumbMethod()
        {
        }

        /// <summary>
        /// The cover comes from the same picture as the thumbnail unless a format says otherwise.
        /// </summary>
        public virtual bool CanExtractCover(int pagenumber)
        {
            return this.CanExtractThumb();
        }

        public virtual void ExtractCoverMethod(int pagenumber)
        {
        }

        public virtual bool CanExtractISBNFileContent()
        {
            return false;
        }

        public virtual void ExtractISBNFileContentMethod()
        {
            this.SelectFirstISBN13();
        }

        public virtual bool CanExtractMetaData()
        {
            return false;
        }

        public virtual void ExtractMetaDataMethod()
        {
            this.SelectFirstISBN13();
        }

        public virtual bool CanExtractData()
        {
            return false;
        }

        public virtual void ExtractDataMethod()
        {
            this.SelectFirstISBN13();
        }

        /// <summary>
        /// Adds the ISBN-13 written in the text (an ISBN-10 is converted) unless it is listed already.
        /// </summary>
        public void AddISBN13FromString(string text)
        {
            var isbn = ISBN.GetISBN13fromText(text, true);
            if (!string.IsNullOrEmpty(isbn))
            {
                DispatchService.Dispatch(() =>
                {
                    if (!this.ListISBN13.Contains(isbn))
                    {
                        this.ListISBN13.Add(isbn);
                    }
                });
            }
        }

        private void SelectFirstISBN13()
        {
            if (string.IsNullOrEmpty(this.SelectedISBN13) && this.ListISBN13.Any())
            {
                this.ISBN13 = this.ListISBN13.First();
                this.SelectedISBN13 = this.ISBN13;
            }
        }
    }
}
