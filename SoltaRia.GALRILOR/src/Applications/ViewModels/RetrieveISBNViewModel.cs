/*
 * Drives a dialog that retrieves ISBN data for a given set of books and writes the results back
 * into them. LoadBooks wraps each book in a scan entry under a progress dialog, and the Scan
 * command then parses every entry, copies the results onto its book and saves once at the end.
 * Changing an entry's selected ISBN calls SaveBook, which saves only while IsSave is true. The
 * flag is cleared while a scan runs and set again when loading or scanning completes. The OK
 * command sets the value that ShowDialog returns.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.GALRILOR.Applications.ViewModels;
using SoltaRia.GALRILOR.Domain;
using SoltaRia.GALRILOR.Resources;

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    public class RetrieveISBNViewModel : ViewModel<IRetrieveISBNView>
    {

        private readonly CompositionContainer container;
        private readonly DelegateCommand okCommand;
        private readonly IUserSettingsService settingsService;
        private readonly IEntityService entityService;
        private readonly List<IScanBook> selectedScanBooks;
        private readonly IEnumerable<Book> Books ;
        /// <summary>
        /// Stays false unless OKHandler runs, so closing the dialog any other way makes ShowDialog
        /// return false.
        /// </summary>
        private bool dialogResult;
        private readonly ICommand savecommand;

        public RetrieveISBNViewModel(CompositionContainer container, IRetrieveISBNView view, IUserSettingsService settingsService, IEntityService entityService, IEnumerable<Book> books)
            : base(view)
        {
            this.container = container;
            this.entityService = entityService;
            this.settingsService = settingsService;
            this.selectedScanBooks = new List<IScanBook>();

            // Starts empty, so CanScan returns false until LoadBooks has added entries.
            scanBooks = new List<IScanBook>();

            this.okCommand = new DelegateCommand(OKHandler, CanOK);
            this.scan = new DelegateCommand(ScanMethod, CanScan);
            Books = books;
            // Wraps SaveBook, the same method that each entry's SelectedISBN13Changed handler
            // calls.
            savecommand = new DelegateCommand(SaveBook);
        }

        private List<IScanBook> scanBooks;

        public List<IScanBook> ScanBooks
        {
            get { return scanBooks; }
            set
            {
                scanBooks = value;
                RaisePropertyChanged("ScanBooks");
            }
        }

        public List<IScanBook> SelectedScanBooks { get { return selectedScanBooks; } }

        private IScanBook selectedScanBook;

        public IScanBook SelectedScanBook
        {
            get { return selectedScanBook; }
            set
            {
                if (selectedScanBook != value)
                {
                    selectedScanBook = value;
                    RaisePropertyChanged("SelectedScanBook");
                }
            }
        }

        /// <summary>
        /// Reads and writes the settings service directly, so this view model keeps no copy of the
        /// value.
        /// </summary>
        public bool IsExtractCover
        {
            get { return settingsService.ExtractCover; }
            set
            {
                settingsService.ExtractCover = value;
                RaisePropertyChanged("IsExtractCover");
            }
        }

        /// <summary>
        /// Gate for SaveBook: false until LoadBooks completes, false during a scan, and true again
        /// when the scan completes.
        /// </summary>
        public bool IsSave { get; set; }
        private ICommand scan;
        private ICommand save;

        public ICommand Scan
        {
            get { return scan; }
            set
            {
                if (scan != value)
                {
                    scan = value;
                    RaisePropertyChanged("Scan");
                }
            }
        }

        public ICommand Save
        {
            get { return save; }
            set
            {
                if (save != value)
                {
                    save = value;
                    RaisePropertyChanged("Save");
                }
            }
        }
        public void LoadBooks()
        {
            // Paired with EndInitManual in CompleteWork, so the view stays in manual-init mode for
            // the whole progress run.
            ViewCore.BeginInitManual();
            var pview = container.GetExportedValue<IProgressView>();
            var viewmodel = new ProgressViewModel(pview);
            viewmodel.Text = Strings.Loadingddd;
            viewmodel.Maximum = Books.Count();
            viewmodel.DoWork = () =>
            {
                foreach (var book in Books)
                {
                    // Each entry keeps its source book in UpdateBook so later conversions write
                    // back into it, and both ISBN fields start at the book's current ISBN13.
                    var scanBook = ScanListViewModel.CreateScanBook(container, entityService, View, book.BookLocation, 0) as ScanBook;
                    scanBook.UpdateBook = book;
                    scanBook.Thumb = book.Thumb;
                    scanBook.ISBN13 = book.ISBN13;
                    scanBook.SelectedISBN13 = book.ISBN13;
                    // Subscribing after SelectedISBN13 is assigned keeps that first assignment
                    // from reaching SaveBook through this handler.
                    scanBook.SelectedISBN13Changed += SaveBook;
                    ScanBooks.Add(scanBook);
                    viewmodel.Progress += 1;
                }

            };
            viewmodel.CompleteWork = () =>
                                         {
                                             ViewCore.EndInitManual();
                                             // Items were added to the existing list instance,
                                             // which raises no notification by itself, so
                                             // ScanBooks is announced explicitly.
                                             IsSave = true;
                                             RaisePropertyChanged("ScanBooks");
                                         };
            viewmodel.ShowDialog(ViewCore);
        }
        private void SaveBook()
        {
            if(IsSave)
            {

                var converter = new BookConverter<ScanBook>();
                // Converts only the currently selected entry back into its book, then persists
                // through the entity controller.
                converter.UpdateBookFromScanBook(SelectedScanBook as ScanBook);
                var controller = container.GetExportedValue<IEntityController>();
                controller.Save();
            }

        }
        /// <summary>
        /// Kept as a field. The DoWork lambda in ScanMethod reads its Progress, Maximum and Worker
        /// for status text and cancellation.
        /// </summary>
        ProgressViewModel viewmodel;

        private void ScanMethod()
        {
            // Cleared first so that ISBN changes raised while entries are parsed do not save book
            // by book. The single Save after the loop covers them.
            IsSave = false;
            ViewCore.BeginInitManual();
            var pview = container.GetExportedValue<IProgressView>();
            viewmodel = new ProgressViewModel(pview);
            viewmodel.Text = Strings.Retrieveingddd;
            viewmodel.Maximum = ScanBooks.Count;
            viewmodel.DoWork = () =>
               {
                   foreach (IScanBook scanBook in ScanBooks)
                   {
                       // Example: with 5 entries, Progress is 2 before the third book, so SubText
                       // is formatted with 3 and 5.
                       viewmodel.SubText = string.Format(Strings.Retrieveprog, viewmodel.Progress + 1, viewmodel.Maximum);
                       viewmodel.Text = string.Format("'{0}'", ((scanBook as ScanBook).UpdateBook.Title));
                       // Checked before each book. A cancelled scan leaves the later books
                       // unparsed but still reaches the Save after the loop.
                       if (viewmodel.Worker.CancellationPending)
                           break;
                       try
                       {
                           // A failure in parsing or conversion is logged only when Log.Logger is
                           // set, and the loop goes on with the next book.
                           ScanListViewModel.ParseBook(settingsService, scanBook);
                           var converter = new BookConverter<ScanBook>();
                           converter.UpdateBookFromScanBook(scanBook as ScanBook);
                       }
                       catch (System.Exception exception)
                       {
                           if (Log.Logger != null)
                               Log.Logger.Error(string.Format("Error scan  files - {0}",
                                                              exception.Message));
                       }
                       // Counted for failed books too, so the next book shows its own position.
                       viewmodel.Progress += 1;
                   }
                   // One save persists every book converted so far, including those finished
                   // before a cancel.
                   var controller = container.GetExportedValue<IEntityController>();
                   controller.Save();
               };
            viewmodel.CompleteWork = () =>
               {
                   ViewCore.EndInitManual();
                   IsSave = true;
               };
            viewmodel.ShowDialog(ViewCore);
        }

        private bool CanScan()
        {
            // Scan is enabled only while there is at least one entry.
            return ScanBooks.Any();
        }

        public void Focus()
        {
            ViewCore.FocusFirstControl();
        }

        public bool ShowDialog(object owner)
        {

            // dialogResult is read after the view's ShowDialog returns, so it reflects whether
            // OKHandler ran meanwhile.
            ViewCore.ShowDialog(owner);
            return dialogResult;
        }

        private void OKHandler()
        {
            dialogResult = true;
            ViewCore.Close();
        }

        private bool CanOK()
        {
            // OK is always available.
            return true;
        }

        public ICommand OkCommand
        {
            get { return this.okCommand; }
        }

    }
}
