/*
 * Drives the main window. It copies the list selection into the shared BookController and the book
 * presenter, and opens the secondary dialogs, mostly by taking them from the container. It edits
 * the user settings in a modal options window that saves on OK and reloads otherwise. It also
 * starts a single OPDS web server over the library's books. The library explorer's selected node
 * narrows the books shown, and a change to that node raises ShownBooks again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Waf.Applications;
using System.Windows.Input;
using AlfaReader.ReaderService;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.ViewModels.BookPresenter;
using SoltaRia.GALRILOR.Applications.ViewModels.Export;
using SoltaRia.GALRILOR.Applications.ViewModels.Import;
using SoltaRia.GALRILOR.Applications.ViewModels.ScanView;
using SoltaRia.GALRILOR.Applications.ViewModels.WebSearch;
using SoltaRia.GALRILOR.Applications.ViewModels.WebUpdate;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.GALRILOR.Domain;
using DelegateCommand = SoltaRia.Common.DelegateCommand;

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    /// <summary>
    /// The main window: the library's books, the book presenter, the option pages and the web server.
    /// </summary>
    [Export]
    public class ShellViewModel : ViewModel<IShellView>
    {
        private readonly IEntityService entityService;
        private readonly IUserSettingsService settings;
        private readonly BookController bookController;
        /// <summary>
        /// This field is assigned only after Start succeeds, so it also serves as the
        /// already-running flag.
        /// </summary>
        private WebServer webServer;
        /// <summary>
        /// Holds the options window that is currently open, so that SaveOptionsMethod can close it.
        /// </summary>
        private IOptionsView optionsView;
        /// <summary>
        /// Set by SaveOptionsMethod and read after the options window closes, to decide whether the
        /// settings are kept or reloaded.
        /// </summary>
        private bool optionsSaved;
        private int optionsPage;

        [ImportingConstructor]
        public ShellViewModel(IShellView view, BookPresenterViewModel bookPresenter, IEntityService entityService,
            IUserSettingsService settings, BookController bookController, LibraryExplorerViewModel libraryExplorer) : base(view)
        {
            LibraryExplorer = libraryExplorer;
            // Init runs before the handler below is attached, so property changes made during Init
            // do not raise ShownBooks.
            LibraryExplorer.Init();
            LibraryExplorer.PropertyChanged += (s, e) =>
            {
                // ShownBooks is computed on each read, so the view reads it again only when this
                // notification is raised.
                if (e.PropertyName == nameof(LibraryExplorerViewModel.SelectedItem)) RaisePropertyChanged(nameof(ShownBooks));
            };
            BookPresenter = bookPresenter;
            this.entityService = entityService;
            this.settings = settings;
            this.bookController = bookController;
            SelectionChangedCommand = new DelegateCommand<IList>(SelectionChanged);
            ShowOptions = new DelegateCommand(() => ShowOptionsWindow(0));
            SaveOptions = new DelegateCommand(SaveOptionsMethod);
            StartWebServer = new DelegateCommand(StartWebServerMethod);
            Exit = new DelegateCommand(() => ViewCore.Close());
        }

        public BookPresenterViewModel BookPresenter { get; }

        public SyncObservableCollection<Book> Books => entityService.Books;

        public IUserSettingsService Settings => settings;

        /// <summary>
        /// The page the options window opens on.
        /// </summary>
        public int OptionsPage
        {
            get { return optionsPage; }
            set { SetProperty(ref optionsPage, value); }
        }

        /// <summary>
        /// Takes the books selected in the list (IList of Book).
        /// </summary>
        public ICommand SelectionChangedCommand { get; }

        public ICommand ShowOptions { get; }

        public ICommand SaveOptions { get; }

        public ICommand StartWebServer { get; }

        public ICommand Exit { get; }

        #region Screens

        /// <summary>
        /// These properties build a new command on each read; Screen takes the dialog's view model
        /// from the container only when the command runs.
        /// </summary>
        public ICommand ScanBooks => new DelegateCommand(() => Screen<ScanRootViewModel>().ShowDialog(ViewCore));

        /// <summary>
        /// Enabled only while the BookController holds a selected book, which SelectionChanged
        /// keeps in step with the list.
        /// </summary>
        public ICommand RetrieveISBN => new DelegateCommand(RetrieveISBNMethod, () => bookController.SelectedBooks.Any());

        public ICommand Import => new DelegateCommand(() => Screen<ImportRootViewModel>().ShowDialog(ViewCore));

        public ICommand ImportOldLibrary => new DelegateCommand(() => ImportOldLibraryMethod(false));

        public ICommand ImportBookCat => new DelegateCommand(() => ImportOldLibraryMethod(true));

        public ICommand Export => new DelegateCommand(() => Screen<ExportViewModel>().ShowDialog(ViewCore));

        public ICommand EditBooks => new DelegateCommand(() => Screen<EditBooksParametersViewModel>().ShowDialog(View),
            () => bookController.SelectedBooks.Any());

        public ICommand WebSearch => new DelegateCommand(() => Screen<WebSearchRootViewModel>().ShowDialog(View, false));

        /// <summary>
        /// Searches the web for the selected book and transfers what is found into it.
        /// </summary>
        public ICommand WebSearchSelected => new DelegateCommand(WebSearchSelectedMethod, () => bookController.SelectedBooks.Any());

        public ICommand WebUpdate => new DelegateCommand(() => Screen<WebUpdateRootViewModel>().ShowDialog(View, bookController.SelectedBooks.ToList()),
            () => bookController.SelectedBooks.Any());

        /// <summary>
        /// The side pane of the library explorer; its selected node limits the books listed.
        /// </summary>
        public LibraryExplorerViewModel LibraryExplorer { get; }

        /// <summary>
        /// A PaneNode selection lists its own books; with no selection, or with any other kind of
        /// node, the whole library is shown.
        /// </summary>
        public IEnumerable<Book> ShownBooks => (LibraryExplorer.SelectedItem as PaneNode)?.Books ?? (IEnumerable<Book>)Books;

        private static T Screen<T>()
        {
            // Parts exported as NonShared, such as WebSearchRootViewModel, come back as a fresh
            // instance on every call.
            return ApplicationController.Container.GetExportedValue<T>();
        }

        private void RetrieveISBNMethod()
        {
            var container = ApplicationController.Container;
            // The view model receives a copy of the selection, so later changes to the selection
            // do not change the books it works on.
            var retrieve = new RetrieveISBNViewModel(container, container.GetExportedValue<IRetrieveISBNView>(), settings,
                entityService, bookController.SelectedBooks.ToList());
            retrieve.LoadBooks();
            retrieve.ShowDialog(View);
        }

        private void WebSearchSelectedMethod()
        {
            // Only the first selected book is searched; the command's guard ensures the selection
            // is not empty here.
            var book = bookController.SelectedBooks.First();
            var search = Screen<WebSearchRootViewModel>();
            search.Book = book;
            // Transfer mode makes the dialog fill this book through Update instead of saving
            // results as new books.
            search.IsTransferMode = true;
            // The search uses the ISBN-13 when the book has one, and falls back to the title
            // otherwise.
            search.SearchText = string.IsNullOrEmpty(book.ISBN13) ? book.Title : book.ISBN13;
            // Passing true starts the search before the dialog opens.
            search.ShowDialog(View, true);
        }

        private void ImportOldLibraryMethod(bool isBookCat)
        {
            // The flag is passed on to an import view model that is built here directly, rather
            // than taken from the container.
            new GALRILORImportViewModel(Screen<IAEMImportView>(), isBookCat).ShowDialog(View);
        }

        #endregion

        public void Show()
        {
            ViewCore.Show();
        }

        /// <summary>
        /// Nothing is left to load here: the start opens the library before the shell is made.
        /// </summary>
        public void LoadComplete()
        {
        }

        /// <summary>
        /// Serves the library on the port of the settings (OPDS catalogue and files); a second call
        /// while it runs does nothing.
        /// </summary>
        public void StartWebServerMethod()
        {
            if (webServer != null)
            {
                return;
            }
            try
            {
                var credential = settings.IsUseAuthentication ? new NetworkCredential(settings.WebServerUser, settings.WebServerPassword) : null;
                var server = new WebServer(string.Format("http://+:{0}/", settings.OPDSServerPort),
                    string.IsNullOrEmpty(settings.OPDSServerName) ? ApplicationConstants.ProgramName : settings.OPDSServerName,
                    entityService.Books, credential);
                server.Start();
                webServer = server;
            }
            catch (Exception e)
            {
                // A failed start is reported and leaves webServer null, so the command can be run
                // again, for example after the port is changed.
                ApplicationController.ShowError(e);
            }
        }

        public void ShowOptionsWindow(int page)
        {
            ShowOptionsWindow(page, View);
        }

        /// <summary>
        /// The options window over the settings, opened on the page (4 = transfer of web and import
        /// data, 5 = web server). OK saves them; any other close reloads the saved values.
        /// </summary>
        public void ShowOptionsWindow(int page, object owner)
        {
            OptionsPage = page;
            optionsView = ApplicationController.Container.GetExportedValue<IOptionsView>();
            // The options window binds to this view model, and its pages reach Settings and
            // OptionsPage through it.
            optionsView.DataContext = this;
            // Reset before every showing, so that a save made in an earlier window does not carry
            // over.
            optionsSaved = false;
            optionsView.ShowDialog(owner);
            if (!optionsSaved)
            {
                // Reloading discards any unsaved changes made to the settings while the window was
                // open.
                settings.Reload();
            }
        }

        /// <summary>
        /// Opens the page where a higher edition can be bought; nothing here raises the edition.
        /// </summary>
        public void ShowBuyNow(AVersion version)
        {
            Process.Start(ApplicationConstants.BuyNowUrl);
        }

        private void SaveOptionsMethod()
        {
            // The settings are saved and the flag is set before the window closes, so
            // ShowOptionsWindow sees optionsSaved as true once ShowDialog returns.
            settings.Save();
            optionsSaved = true;
            optionsView.Close();
        }

        private void SelectionChanged(IList items)
        {
            // A null list is treated as an empty selection, and items that are not books are
            // dropped.
            var books = items?.OfType<Book>().ToList() ?? new List<Book>();
            // The shared selection is cleared and refilled in place rather than replaced, so
            // everything holding this collection sees the new items.
            bookController.SelectedBooks.Clear();
            foreach (var book in books)
            {
                bookController.SelectedBooks.Add(book);
            }
            // The presenter shows the first selected book, or nothing when the selection is empty.
            BookPresenter.BookViewModel.SelectedBook = books.FirstOrDefault();
        }
    }
}
