/*
 * Edits a copy of a book record fetched from the web and commits it back to the shared
 * WebBookViewModel when editing ends. The constructor wires up four commands and calls BeginEdit.
 * BeginEdit clones the stored book, fills Authors, Genres and Tags from the clone, listens for
 * changes to those collections, and converts Description and TOC from HTML to RTF. While editing,
 * items removed from the three collections are also removed from the clone's own lists, but added
 * items are not copied. EndEdit detaches the listeners, puts the clone in place of the stored book
 * and converts the two text fields back to HTML.
 */
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.RTF;
using SoltaRia.Common;
using Microsoft.Win32;
using Simple.ImageResizer;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    [Export]
    public class EditWebBookViewModel : System.Waf.Applications.ViewModel<Views.WebSearchRootView.ISearchWebBookView>, IEditableObject
    {
        /// <summary>
        /// These backing fields stay null until their property getter first runs, which creates
        /// each collection lazily.
        /// </summary>
        ContinuousCollection<BaseAuthor> authors;
        ContinuousCollection<string> genres;
        ContinuousCollection<string> tags;
        string selectedGenre;
        ICommand viewCover;
        ICommand openDetailUrl;
        ICommand downloadFront;
        ICommand downloadBack;


        /// <summary>
        /// Reads and writes go through WebBookViewModel.WebBook, so the setter replaces the book
        /// held by the injected view model rather than a field of this class.
        /// </summary>
        public WebBook BackupBook
        {
            get { return WebBookViewModel.WebBook; }
            private set { WebBookViewModel.WebBook = value; }
        }
        public WebBookViewModel WebBookViewModel { get; }

        public EditWebBookViewModel(Views.WebSearchRootView.ISearchWebBookView view, WebBookViewModel webBookViewModel) : base(view)
        {
            // This must be assigned before BeginEdit runs, because BeginEdit reads BackupBook
            // through this property.
            WebBookViewModel = webBookViewModel;
            openDetailUrl = new DelegateCommand(OpenDetailUrlMethod, CanOpenDetailUrl);
            downloadFront = new DelegateCommand(DownloadFrontMethod, CanDownloadFront);
            downloadBack = new DelegateCommand(DownloadBackMethod, CanDownloadBack);
            viewCover = new DelegateCommand<string>(ViewCoverMethod, CanViewCover);
            BeginEdit();
        }

        public ContinuousCollection<BaseAuthor> Authors
        {
            get { return authors ?? (authors = new ContinuousCollection<BaseAuthor>()); }
        }

        public ContinuousCollection<string> Genres
        {
            get { return genres ?? (genres = new ContinuousCollection<string>()); }
        }
        public ContinuousCollection<string> Tags
        {
            get { return tags ?? (tags = new ContinuousCollection<string>()); }
        }

        /// <summary>
        /// This is the working clone made in BeginEdit. It is null if Clone returned something
        /// other than a WebBook.
        /// </summary>
        public WebBook WebBook { get; private set; }

        public string SelectedGenre
        {
            get { return selectedGenre; }
            set
            {
                selectedGenre = value;
                RaisePropertyChanged(nameof(SelectedGenre));
            }
        }

        public string FrontCover
        {
            // This yields an empty string unless LargeImage names an existing file, so the image
            // binding gets no path rather than a missing one. The tooltip shows the raw value
            // either way.
            get { return File.Exists(WebBook.LargeImage) ? WebBook.LargeImage : string.Empty; }
        }

        public string BackCover
        {
            get { return File.Exists(WebBook.BackImage) ? WebBook.BackImage : string.Empty; }
        }

        public string FrontCoverToolTip
        {
            get { return WebBook.LargeImage; }
        }

        public string BackCoverToolTip
        {
            get { return WebBook.BackImage; }
        }

        public ICommand ViewCover
        {
            get { return viewCover; }
            set
            {
                viewCover = value;
                RaisePropertyChanged(nameof(ViewCover));
            }
        }

        public ICommand OpenDetailUrl
        {
            get { return openDetailUrl; }
            set
            {
                openDetailUrl = value;
                RaisePropertyChanged(nameof(OpenDetailUrl));
            }
        }
        public ICommand DownloadFront
        {
            get { return downloadFront; }
            set
            {
                downloadFront = value;
                RaisePropertyChanged(nameof(DownloadFront));
            }
        }

        public ICommand DownloadBack
        {
            get { return downloadBack; }
            set
            {
                downloadBack = value;
                RaisePropertyChanged(nameof(DownloadBack));
            }
        }

        void ViewCoverMethod(string coverpath)
        {
            // The viewer view is resolved from the container and shown as a dialog owned by this
            // view.
            var w = new CoverViewerViewModel(ApplicationController.Container.GetExportedValue<Views.ICoverViewerView>(), coverpath);
            w.ShowDialog(View);
        }

        bool CanViewCover(string file)
        {
            // The path arrives as the command parameter. A null or missing path gives false.
            return System.IO.File.Exists(file);
        }

        void DownloadFrontMethod()
        {
            // Here true selects the front cover and false the back. Afterwards both properties are
            // raised so FrontCover re-checks File.Exists against the possibly updated path.
            ImageHelper.DownloadCoverWindow(WebBook, true, this);
            RaisePropertyChanged(nameof(FrontCover));
            RaisePropertyChanged(nameof(FrontCoverToolTip));
        }

        bool CanDownloadFront()
        {
            // The command is enabled whenever a path is set, even if the file already exists
            // locally.
            return !string.IsNullOrEmpty(WebBook.LargeImage);
        }

        void DownloadBackMethod()
        {
            ImageHelper.DownloadCoverWindow(WebBook, false, this);
            RaisePropertyChanged(nameof(BackCover));
            RaisePropertyChanged(nameof(BackCoverToolTip));
        }

        bool CanDownloadBack()
        {
            return !string.IsNullOrEmpty(WebBook.BackImage);
        }

        public void OpenDetailUrlMethod()
        {
            try
            {
                Uri detailUri;
                // Only absolute http or https addresses reach Process.Start. For example, an ftp
                // address parses but fails the scheme check, and a bare host name without a scheme
                // is not absolute, so both return silently.
                if (!TryGetWebUri(WebBook.DetailUrl, out detailUri))
                {
                    return;
                }
                Process.Start(new ProcessStartInfo(detailUri.AbsoluteUri));
            }
            catch (Exception ex)
            {
                // Launch failures are shown to the user rather than thrown out of the command.
                ApplicationController.ShowError(ex);
            }

        }

        static bool TryGetWebUri(string url, out Uri uri)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public bool CanOpenDetailUrl()
        {
            // This checks only for a non-empty value, so the command can be enabled for a URL that
            // TryGetWebUri then rejects, in which case execution does nothing.
            return !string.IsNullOrEmpty(WebBook.DetailUrl);
        }

        public void BeginEdit()
        {
            // All edits go to this clone, so the stored book stays unchanged until EndEdit.
            WebBook = BackupBook.Clone() as WebBook;
            if (WebBook != null)
            {
                Authors.AddRange(WebBook.BaseAuthors);
                Genres.AddRange(WebBook.Genres);
                Tags.AddRange(WebBook.Tags);

                // The handlers are attached after the initial AddRange calls, so filling the
                // collections triggers no handler work.
                Authors.CollectionChanged += BaseAuthors_CollectionChanged;
                Genres.CollectionChanged += Genres_CollectionChanged;
                Tags.CollectionChanged += Tags_CollectionChanged;

                // These are converted to RTF for editing. EndEdit reverses the conversion.
                WebBook.Description = RtfConverter.ConvertHTMLtoRTF(WebBook.Description);
                WebBook.TOC = RtfConverter.ConvertHTMLtoRTF(WebBook.TOC);
            }
        }

        public void EndEdit()
        {
            // The handlers are detached first so that later changes to the collections no longer
            // touch the committed book.
            Authors.CollectionChanged -= BaseAuthors_CollectionChanged;
            Genres.CollectionChanged -= Genres_CollectionChanged;
            Tags.CollectionChanged -= Tags_CollectionChanged;
            // After this line BackupBook and WebBook are the same object, so the next two lines
            // replace the RTF text with HTML on that shared instance.
            BackupBook = WebBook;

            // Description and TOC are turned back from RTF into HTML for the stored book.
            BackupBook.Description = RtfConverter.ConvertRTFtoHTML(WebBook.Description);
            BackupBook.TOC = RtfConverter.ConvertRTFtoHTML(WebBook.TOC);
        }

        /// <summary>
        /// Nothing is undone here because the stored book was never modified. The collection
        /// handlers stay attached.
        /// </summary>
        public void CancelEdit()
        {

        }

        void Tags_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only removals are mirrored. Each removed string is removed from the clone's Tags by
            // value.
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    string currentItem = item as string;
                    if (currentItem != null)
                    {
                        WebBook.Tags.Remove(currentItem);
                    }
                }
            }
        }

        void Genres_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // This follows the same removal-only mirroring as the tags handler, applied to the
            // clone's Genres.
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    string currentItem = item as string;
                    if (currentItem != null)
                    {
                        WebBook.Genres.Remove(currentItem);
                    }
                }
            }
        }

        void BaseAuthors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed authors are taken out of the clone's BaseAuthors by whatever equality that
            // collection's Remove uses. Added authors are not copied across.
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    BaseAuthor currentItem = item as BaseAuthor;
                    if (currentItem != null)
                    {
                        WebBook.BaseAuthors.Remove(currentItem);
                    }
                }
            }
        }
    }
}
