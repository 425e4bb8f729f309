/*
 * Drives a modal dialog that refreshes a given set of books from one chosen web site plugin.
 * ShowDialog fills Books and blocks on the window. The update commands switch the active view to a
 * progress page, run SearchMethod on a worker task over a copied book list, then refresh the books
 * and return to the first wizard page. SearchMethod looks up each book by ISBN, copies the first
 * matching web result into it, can drop valid books from Books, and saves through the entity
 * controller. The plugin index and the delete option are kept in the user settings service.
 */
namespace SoltaRia.GALRILOR.Applications.ViewModels.WebUpdate
{
    using SoltaRia.GALRILOR.Applications.Controllers;
    using SoltaRia.GALRILOR.Applications.Services;
    using SoltaRia.GALRILOR.Applications.ViewModels.WebSearchRootView;
    using SoltaRia.GALRILOR.Applications.Views;
    using SoltaRia.GALRILOR.Applications.Views.WebSearchRootView;
    using SoltaRia.GALRILOR.Applications.Views.WebUpdate;
    using SoltaRia.GALRILOR.Domain;
    using SoltaRia.GALRILOR.Resources;
    using SoltaRia.Common;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows.Input;

    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(WebUpdateRootViewModel))]
    public class WebUpdateRootViewModel : System.Waf.Applications.ViewModel<IWebUpdateRootWindow>
    {
        bool dialogResult;

        private System.Waf.Applications.IView activeView;
        
        /// <summary>
        /// Holds the dialog's pages. Only the start page is added, in the constructor, and index 0
        /// is where each update run returns.
        /// </summary>
        public List<System.Waf.Applications.IView> WizardStack { get; set; } = new List<System.Waf.Applications.IView>();

        public System.Waf.Applications.IView ActiveView
        {
            get { return this.activeView; }
            set
            {
                this.activeView = value;
                this.RaisePropertyChanged("ActiveView");
            }
        }
        
        public SyncObservableCollection<Book> Books { get; set; } = new SyncObservableCollection<Book>();

        public SyncObservableCollection<Book> SelectedBooks { get; set; } = new SyncObservableCollection<Book>();

        public ICommand Search { get; set; }


        [ImportingConstructor]
        public WebUpdateRootViewModel(IWebUpdateRootWindow view, IUserSettingsService settingsService, PluginController pluginController)
            : base(view)
        {
            PluginController = pluginController;
            SettingsService = settingsService;
            OkCommand = new DelegateCommand(OKHandler, CanOK);
            ShowOptions = new DelegateCommand(ShowOptionsMethod);
            Help = new DelegateCommand(HelpMethod);            
            UpdateSelected = new DelegateCommand(UpdateSelectedMethod, CanUpdateSelected);
            UpdateAll = new DelegateCommand(UpdateAllMethod, CanUpdateAll);
            SelectionChangedCommand = new DelegateCommand<IList>(SelectionChanged);
            
            // The start page must be added before ActiveView reads WizardStack[0], or that index
            // would be out of range.
            WizardStack.Add(ApplicationController.Container.GetExportedValue<IWebUpdateView>());
            
            ActiveView = WizardStack[0];
        }


        public ICommand SelectionChangedCommand { get; set; }

        private void SelectionChanged(IList list)
        {
            var books = list?.Cast<Book>().ToList();
            // A null selection leaves SelectedBooks unchanged; an empty one, as after the updated
            // books leave the list, clears it.
            if (books == null)
            {
                return;
            }

            // Skips rewriting when the new selection holds the same books, e.g. the same two books
            // reported again, so SelectedBooks is not cleared and refilled for no change.
            if (books.Count == SelectedBooks.Count && books.Intersect(SelectedBooks).Count() == books.Count)
            {
                return;
            }

            SelectedBooks.Clear();
            SelectedBooks.AddRange(books);
        }

        public ICommand ShowOptions { get; set; }

        public ICommand UpdateSelected { get; set; }

        public ICommand UpdateAll { get; set; }

        public ICommand Help { get; set; }


        private void HelpMethod()
        {
            var service = ApplicationController.Container.GetExportedValue<IHelpService>();
            service.OpenHelp(ViewCore);
        }

        public PluginController PluginController { get; }

        public IUserSettingsService SettingsService { get; }

        public ObservableCollection<ISitePlugin> Plugins => PluginController.SitePlugins;

        /// <summary>
        /// Null when the stored index is negative or past the end, or when Plugins is null. With 3
        /// plugins an index of 3 gives null. A null Plugins makes the lifted comparison false, so
        /// the negation also yields null.
        /// </summary>
        public ISitePlugin SelectedPlugin => SelectedIndexPlugin < 0 || !(Plugins?.Count > SelectedIndexPlugin) ? null : Plugins[SelectedIndexPlugin];

        public int SelectedIndexPlugin
        {
            // The index is read from and written to the user settings service rather than held in
            // this view model.
            get { return SettingsService.SelectedPlugin; }
            set
            {
                SettingsService.SelectedPlugin = value;
                RaisePropertyChanged("SelectedIndexPlugin");
            }
        }
                
        private Book selectedBook;

        public Book SelectedBook
        {
            get { return selectedBook; }
            set
            {
                this.selectedBook = value;
                RaisePropertyChanged("SelectedBook");
            }
        }
                               
        /// <summary>
        /// When set, a book with a non-empty ISBN10 is searched by it. All other books are searched
        /// by ISBN13.
        /// </summary>
        public bool IsISBN10Search { get; set; }
        
        private bool isBusy;

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                this.isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public bool IsDeleteBookAfterUpdate
        {
            get
            {
                return SettingsService.IsDeleteBookAfterUpdate;
            }
            set
            {
                SettingsService.IsDeleteBookAfterUpdate = value;
                RaisePropertyChanged();
            }
        }

        private void SetBusy()
        {
            // Progress must return to 0 because SearchMethod counts up from its current value.
            // Without this, a second run of 5 books would show 6 to 10.
            this.Text = string.Empty;
            this.SubText = string.Empty;
            this.Progress = 0;
            this.Maximum = 0;
            this.IsBusy = true;

            // The progress page replaces the start page until the run ends.
            var progress = ApplicationController.Container.GetExportedValue<IWebSearchProgressView>();
            ActiveView = progress;
        }

        private bool isIndeterminate;

        public bool IsIndeterminate
        {
            get { return isIndeterminate; }
            set
            {
                this.isIndeterminate = value;
                RaisePropertyChanged("IsIndeterminate");
            }
        }
        
        private string subText;

        public string SubText
        {
            get { return subText; }
            set
            {
                this.subText = value;
                RaisePropertyChanged("SubText");
            }
        }

        private string text;

        public string Text
        {
            get { return text; }
            set
            {
                this.text = value;
                RaisePropertyChanged("Text");
            }
        }

        private bool CanUpdateAll()
        {
            // Enabled only with a plugin in range and at least one book in the list.
            return SelectedPlugin != null && Books.Any();
        }

        private async void UpdateAllMethod()
        {
            SetBusy();
            try
            {
                // Books.ToList() hands SearchMethod a copy, so removing updated books from Books
                // inside the loop does not change the list being walked.
                await System.Threading.Tasks.Task.Factory.StartNew(() =>SearchMethod(Books.ToList()));
            }
            catch (Exception ex)
            {
                // A failing site (e.g. no network) is shown, the books updated before it are saved, and
                // the dialog returns to its start page.
                ApplicationController.ShowError(ex);
                ApplicationController.Container.GetExportedValue<IEntityController>().Save();
            }
            // Only books still in Books after the run are refreshed. Ones removed as updated are
            // not.
            foreach (var book in Books)
            {
                book.RefreshBookView();
            }

            ActiveView = WizardStack[0];
            IsBusy = false;
        }

        private bool CanUpdateSelected()
        {
            return SelectedPlugin != null && SelectedBooks.Any();
        }

        private async void UpdateSelectedMethod()
        {
            SetBusy();
            // Copied first, as books removed from the list during the run leave the selection.
            var books = SelectedBooks.ToList();
            try
            {
                await System.Threading.Tasks.Task.Factory.StartNew(() => SearchMethod(books));
            }
            catch (Exception ex)
            {
                ApplicationController.ShowError(ex);
                ApplicationController.Container.GetExportedValue<IEntityController>().Save();
            }
            // Walks the copied selection, so every book of the run is refreshed, including any
            // removed from Books.
            foreach (var book in books)
            {
                book.RefreshBookView();
            }

            ActiveView = WizardStack[0];
            IsBusy = false;
        }

        private void SearchMethod(IList<Book> updatedBooks)
        {
            // Progress starts at the 0 set by SetBusy. Each book adds one before the text is
            // formatted, so the first of 4 books shows 1 and 4.
            Maximum = updatedBooks.Count;
            IsIndeterminate = false;
            foreach (var book in updatedBooks)
            {
                Progress = Progress + 1;
                SubText = string.Format(Strings.Updateprog, Progress, Maximum);
                Text = "'" + book.Title + "'";

                if (IsISBN10Search && !string.IsNullOrEmpty(book.ISBN10))
                {
                    SelectedPlugin.Search(book.ISBN10);
                }
                else
                {
                    SelectedPlugin.Search(book.ISBN13);
                }

                // Takes the first web result whose title contains the book's title, or whose
                // ISBN10 or ISBN13 contains the book's non-empty one. For example, a book titled
                // 'Dune' matches a result titled 'Dune Messiah'. The null checks keep Contains
                // from being called on a missing web ISBN.
                var webBook = SelectedPlugin.WebBooks.FirstOrDefault(w => w.Title.Contains(book.Title) ||
                ((w.ISBN10 != null && !string.IsNullOrEmpty(book.ISBN10) && w.ISBN10.Contains(book.ISBN10)) || (w.ISBN13 != null && !string.IsNullOrEmpty(book.ISBN13) && w.ISBN13.Contains(book.ISBN13))));
                if (webBook != null)
                {
                    // заполнить веб книгу полными данными
                    SelectedPlugin.FillWebBook(webBook);
                    var wbm = new WebBookViewModel(webBook);
                    var converter = new WebBookConverter();
                    converter.Convert(wbm.WebBook, book);

                    // A book leaves Books only when the converted data makes it valid and the
                    // delete option is on.
                    if (book.IsValid)
                    {
                        if(IsDeleteBookAfterUpdate)
                        Books.Remove(book);
                    }
                }
            }

            // After the loop the bar turns indeterminate while one save covers the whole run. If a
            // search throws, this save is skipped and the callers' catch blocks save instead.
            this.IsIndeterminate = true;
            this.SubText = string.Empty;
            this.Text = Strings.Savingddd;
            ApplicationController.Container.GetExportedValue<IEntityController>().Save();
        }

        private int progress;

        public int Progress
        {
            get { return progress; }
            set
            {
                this.progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        private int maximum;

        public int Maximum
        {
            get { return maximum; }
            set
            {
                this.maximum = value;
                RaisePropertyChanged("Maximum");
            }
        }

        private void ShowOptionsMethod()
        {
            var mainVm = ApplicationController.Container.GetExportedValue<ShellViewModel>();
            mainVm.ShowOptionsWindow(4);
        }
        
        public bool ShowDialog(object owner, ICollection<Book> list)
        {
            // Fills Books between SuspendNotifications and ResumeNotifications, then shows the
            // window. The result is true only if OKHandler ran, since dialogResult otherwise keeps
            // its default false.
            Books.SuspendNotifications();
            Books.AddRange(list);
            Books.ResumeNotifications();

            ViewCore.ShowDialog(owner);
            return dialogResult;
        }

        private void OKHandler()
        {
            // Set before Close, so ShowDialog returns true once the window has closed.
            this.dialogResult = true;
            this.ViewCore.Close();
        }

        private bool CanOK()
        {
            return true;
        }

        public ICommand OkCommand { get; set; }
        
    }

}
