/*
 * Drives a dialog that imports books from a chosen database file into the application's book
 * store. Setting DbPath closes any earlier reader, opens a new one and loads the genre, publisher
 * and series tables that the view binds to. The selection properties pass filter choices to that
 * reader. Load fills ImportBooks on a progress dialog, and Save fills, validates and adds each
 * selected book on a second progress dialog. The active reader is shared by every command and is
 * closed when ShowDialog returns, so load and save commands need a path that opened a reader.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Waf.Applications;
using System.Waf.Foundation;
using System.Windows.Input;
using System.ComponentModel.Composition;
using System.Collections.ObjectModel;
using System.Data;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Domain;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.Import;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    public class GALRILORImportViewModel : ViewModel<IAEMImportView>
    {

        /// <summary>
        /// Services are resolved from the application container in the constructor, not injected,
        /// and are kept for the life of the dialog.
        /// </summary>
        private readonly IQuestionService questionservice;
        /// <summary>
        /// The selection the save and duplicate commands act on; this class only reads and removes
        /// from it.
        /// </summary>
        private readonly AObservableCollection<Book> selectedImportBooks;
        private readonly IEntityController entityController;
      private readonly IUserSettingsService settingsService;
        private readonly DelegateCommand okCommand;

        private bool dialogResult;
        /// <summary>
        /// The open reader for the current DbPath; null when no file is chosen, the file is missing
        /// or its extension is not recognised.
        /// </summary>
        private IAEMImport import;

        private string dbpath;

        private DataTable genresTable;
        private DataTable seriesTable;
        private DataTable publishersTable;

        private bool canLoadPublishers;
        private bool canLoadSeries;
        private bool canLoadGenres;

        private List<Book> importBooks;
        private ICommand browse;

        private ICommand load;

        private ICommand stopload;

        private ICommand save;

        private ICommand stopSave;

        private ICommand removeDuplicates;
        /// <summary>
        /// The most recent progress dialog, kept so CanRemoveDuplicates can tell whether its worker
        /// is still running.
        /// </summary>
        private ProgressViewModel viewmodel;

        
        private bool isBookCat;
        public bool IsBookCat
        {
            get { return isBookCat; }
            set { isBookCat = value; }
        }

        private ICommand help;
        public ICommand Help
        {
            get { return help; }
            set { help = value; }
        }


        /// <summary>
        /// isBookCat picks the BookCat reader for any file and turns off the saved-path prefill and
        /// the help window.
        /// </summary>
        public GALRILORImportViewModel(IAEMImportView view, bool isBookCat)
            : base(view)
        {
            selectedImportBooks = new AObservableCollection<Book>();
            this.IsBookCat = isBookCat;

            this.questionservice = ApplicationController.Container.GetExportedValue<IQuestionService>();
            this.entityController = ApplicationController.Container.GetExportedValue<IEntityController>();
            this.settingsService = ApplicationController.Container.GetExportedValue<IUserSettingsService>();
            
            this.okCommand = new DelegateCommand(OKHandler, CanOKHandler);

            this.browse = new DelegateCommand(BrowseMethod);
            this.load = new DelegateCommand(LoadMethod, CanLoad);
            this.save = new DelegateCommand(SaveMethod, CanSave);
           this.removeDuplicates = new DelegateCommand(RemoveDuplicatesMethod, CanRemoveDuplicates);
            // Setting DbPath opens the reader at once, so a remembered database has its filter
            // tables ready when the dialog appears.
            if (!IsBookCat && !String.IsNullOrEmpty(settingsService.GALRILORDataBase))
            {
                DbPath = settingsService.GALRILORDataBase;
            }
            // CanLoad needs an open reader and an existing file, so this must run after DbPath is
            // assigned; all three flags get the same value.
            CanLoadGenres = CanLoadPublishers = CanLoadSeries = CanLoad();

            Help = new DelegateCommand(HelpMethod);
        }

        
        /// <summary>
        /// Help only opens in the database mode; in BookCat mode the command does nothing.
        /// </summary>
        private void HelpMethod()
        {
            if (!IsBookCat)
            {
                ApplicationController.Container.GetExportedValue<IHelpService>().OpenHelp(ViewCore);
            }
        }

        /// <summary>
        /// Closes any previous import before opening a new one, so only one source connection stays
        /// open at a time. A path that does not exist, or of another extension, leaves no import.
        /// </summary>
        private void CreateImport(string path)
        {
            if (import != null)
            {
                import.CloseConnection();
                import = null;
            }
            if (File.Exists(path))
            {
                // The constructor flag decides the reader; otherwise the file extension does,
                // compared case-insensitively, so ".GALRILOR" and ".galrilor" both pick the same reader.
                if (IsBookCat)
                {
                    import = new BookCatImport(path);
                }
                else
                if (Path.GetExtension(path) != null)
                {
                    switch (Path.GetExtension(path).ToLower())
                    {
                        case ".galrilor1":
                            import = new AEMv1Import(path);
                          break;
                        case ".galrilor":
                            import = new AEMv2Import(path);
                          break;
                        default:
                            return;
                    }
                }
                // The three lookup tables come from the new reader, and the select flags are
                // cleared so no filter from a previous file stays on.
                GenresTable = import.LoadTableGenres();
                PublishersTable = import.LoadTablePublishers();
                SeriesTable = import.LoadTableSeries();
                IsSelectGenres = IsSelectPublishers = IsSelectSeries = false;
            }


        }

        /// <summary>
        /// The setter reopens the reader even when the same path is assigned again, because
        /// CreateImport runs on every set.
        /// </summary>
        public string DbPath
        {
            get { return dbpath; }
            set
            {
                dbpath = value;
                CreateImport(dbpath);
                RaisePropertyChanged("DbPath");
            }
        }

        /// <summary>
        /// Reads false when there is no reader; the setter writes straight to the reader, so it
        /// expects one to be open, as do the other two select flags.
        /// </summary>
        public bool IsSelectPublishers
        {
            get { return import != null && import.IsSelectPublishers; }
            set
            {
                import.IsSelectPublishers = value;
                RaisePropertyChanged("IsSelectPublishers");
            }
        }

        public bool CanLoadPublishers
        {
            get { return this.canLoadPublishers; }
            set
            {
                this.canLoadPublishers = value;
                RaisePropertyChanged("CanLoadPublishers");
            }
        }

        public bool IsSelectSeries
        {
            get { return import != null && import.IsSelectSeries; }
            set
            {
                import.IsSelectSeries = value;
                RaisePropertyChanged("IsSelectSeries");
            }
        }

        public bool CanLoadSeries
        {
            get { return this.canLoadSeries; }
            set
            {
                this.canLoadSeries = value;
                RaisePropertyChanged("CanLoadSeries");
            }
        }

        public bool IsSelectGenres
        {
            get { return import != null && import.IsSelectGenres; }
            set
            {
                import.IsSelectGenres = value;
                RaisePropertyChanged("IsSelectGenres");
            }
        }

        public bool CanLoadGenres
        {
            get { return this.canLoadGenres; }
            set
            {
                this.canLoadGenres = value;
                RaisePropertyChanged("CanLoadGenres");
            }
        }

        public DataTable GenresTable
        {
            get { return genresTable; }
            set
            {
                genresTable = value;
                RaisePropertyChanged("GenresTable");
            }
        }

        public DataTable SeriesTable
        {
            get { return seriesTable; }
            set
            {
                seriesTable = value;
                RaisePropertyChanged("SeriesTable");
            }
        }

        public DataTable PublishersTable
        {
            get { return publishersTable; }
            set
            {
                publishersTable = value;
                RaisePropertyChanged("PublishersTable");
            }
        }



        /// <summary>
        /// Write-only in effect: the getter always returns null and the setter copies the row's
        /// "Value" column to the reader as the chosen filter; a null row is ignored.
        /// </summary>
        public DataRowView SelectedPublisher
        {
            get { return null; }
            set
            {
                if (value != null)
                {
                    import.SelectedPublisher = value["Value"].ToString();
                }
            }
        }

        public DataRowView SelectedSeries
        {
            get { return null; }
            set
            {
                if (value != null)
                {
                    import.SelectedSeries = value["Value"].ToString();
                }
            }
        }

        public DataRowView SelectedGenre
        {
            get { return null; }
            set
            {
                if (value != null)
                {
                    import.SelectedGenre = value["Value"].ToString();
                }
            }
        }




        /// <summary>
        /// Holds the reader's own list after a load or save, not a copy, except after
        /// RemoveDuplicates.
        /// </summary>
        public List<Book> ImportBooks
        {
            get { return importBooks; }
            set
            {
                importBooks = value;
                RaisePropertyChanged("ImportBooks");
            }
        }

        public ObservableCollection<Book> SelectedImportBooks
        {
            get { return selectedImportBooks; }
        }

        public ICommand Browse
        {
            get { return browse; }
            set
            {
                if (browse != value)
                {
                    browse = value;

                    RaisePropertyChanged("Browse");
                }
            }
        }

        public ICommand Load
        {
            get { return load; }
            set
            {
                if (load != value)
                {
                    load = value;

                    RaisePropertyChanged("Load");
                }
            }
        }

        public ICommand StopLoad
        {
            get { return stopload; }
            set
            {
                if (stopload != value)
                {
                    stopload = value;

                    RaisePropertyChanged("StopLoad");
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

        public ICommand StopSave
        {
            get { return stopSave; }
            set
            {
                if (stopSave != value)
                {
                    stopSave = value;

                    RaisePropertyChanged("StopSave");
                }
            }
        }

        public ICommand RemoveDuplicates
        {
            get { return removeDuplicates; }
            set
            {
                if (removeDuplicates != value)
                {
                    removeDuplicates = value;

                    RaisePropertyChanged("RemoveDuplicates");
                }
            }
        }


        private void BrowseMethod()
        {
            string openfilename = questionservice.SelectDBFile();
            if (!String.IsNullOrEmpty(openfilename))
            {
                // The chained assignment runs the DbPath setter first, so the reader is opened
                // before the path is stored in the user settings.
                settingsService.GALRILORDataBase = DbPath = openfilename;

                // Recomputed here because a new path may open a reader or fail to.
                CanLoadGenres = CanLoadPublishers = CanLoadSeries = CanLoad();

            }
        }

        /// <summary>
        /// Clears the cancel flag first, so a cancel from an earlier run does not affect this load.
        /// </summary>
        private void LoadMethod()
        {

            import.IsCancel = false;

            IProgressView presenterview = ApplicationController.Container.GetExportedValue<IProgressView>();

            viewmodel = new ProgressViewModel(presenterview);

            viewmodel.Text = Resources.Strings.Loadingddd;

            viewmodel.Cancel = new DelegateCommand(CancelMethod);

            // DoWork and CompleteWork are handed to the progress view model, which runs them when
            // its dialog is shown.
            viewmodel.DoWork = delegate
              {
                  import.LoadBooks();
              };

            // Setting null first and then the same list makes the bound view drop its items before
            // they are shown again; all loaded books are then selected.
            viewmodel.CompleteWork = delegate
            {
                ImportBooks = null;

                ImportBooks = import.ImportBooks;

                RaisePropertyChanged("ImportBooks");

                ViewCore.SelectAll();
            };

            // The book count is unknown until loading ends, so the bar shows no fixed range.
            viewmodel.IsIndeterminate = true;
            viewmodel.ShowDialog(ViewCore);

          
        }

        /// <summary>
        /// Only sets the reader's cancel flag; the load itself is not stopped from here.
        /// </summary>
        private void CancelMethod()
        {
            import.IsCancel = true;
        }

        private bool CanLoad()
        {
            return (import != null && !String.IsNullOrEmpty(DbPath) && File.Exists(DbPath));

        }

        private void StopLoadMethod()
        {
            viewmodel.Worker.CancelAsync();
        }

        /// <summary>
        /// Book change notifications are suspended before the work starts and resumed only in
        /// CompleteWork, so they stay off for the whole save, including a cancelled one.
        /// </summary>
        public void SaveMethod()
        {
            ApplicationController.Container.GetExportedValue<IEntityService>().Books.SuspendNotifications();

            IProgressView presenterview = ApplicationController.Container.GetExportedValue<IProgressView>();

            viewmodel = new ProgressViewModel(presenterview);

            // The bar runs from zero to the number of selected books.
            viewmodel.Maximum = SelectedImportBooks.Count;

            viewmodel.Text = Resources.Strings.Savingddd;

            viewmodel.DoWork = delegate
            {
                int i = 0;

                // Walks a snapshot of the selection. Each book is filled from the reader and added
                // only if validation passes; added books leave the reader's list and failed ones
                // stay. With 3 selected and 2 valid, 2 are added and 1 remains listed.
                foreach (Book book in SelectedImportBooks.ToList())
                {
                    // Shows the next book number, such as 1 of 3 for the first book, before the
                    // cancel check.
                    viewmodel.SubText = String.Format(Resources.Strings.Importingprog, viewmodel.Progress + 1, viewmodel.Maximum);
                    if (viewmodel.Worker.CancellationPending)
                    {
                        // A cancel stops before the next book, but the books already added are
                        // still saved below.
                        break;
                    }

                    import.FillBook(book);
                    
                    if (ApplicationController.Container.GetExportedValue<BookController>().ValidateBook(book, true))
                    {
                        ApplicationController.Container.GetExportedValue<IEntityService>().Books.Add(book);
                        import.ImportBooks.Remove(book);
                    }

                    i++;
                    // Percent is always passed as 0; the running count travels as the user state.
                    viewmodel.Worker.ReportProgress(0, i);

                }

                // One save call for the whole batch, made even when the loop ended early.
                entityController.Save();
            };

            // Resets the list as after loading so the view drops the books that were imported.
            viewmodel.CompleteWork = delegate
            {
                ApplicationController.Container.GetExportedValue<IEntityService>().Books.ResumeNotifications();
                ImportBooks = null;

                ImportBooks = import.ImportBooks;
            };

            viewmodel.ShowDialog(ViewCore);
        }

        /// <summary>
        /// Saving is enabled only while at least one book is selected.
        /// </summary>
        public bool CanSave()
        {
            return SelectedImportBooks.Any();
        }

        /// <summary>
        /// Removes books whose ISBN-13 already exists, from the list and the selection. The matches
        /// are copied first so the list is not changed while it is being enumerated; the list raises
        /// no change, so the view is given a new one to show.
        /// </summary>
        public void RemoveDuplicatesMethod()
        {
            foreach (Book b in ImportBooks.Where(b => b.IsISBN13Exists).ToList())
            {
              ImportBooks.Remove(b);
              SelectedImportBooks.Remove(b);
            }
            // A new list instance makes the view refresh, and from here on ImportBooks is no
            // longer the reader's own list.
            ImportBooks = ImportBooks.ToList();

        }


        /// <summary>
        /// Disabled while a progress worker is busy, so the list cannot change under a running load
        /// or save; otherwise it needs at least one book whose ISBN-13 is already present.
        /// </summary>
        private bool CanRemoveDuplicates()
        {
            if (viewmodel != null && viewmodel.Worker.IsBusy)
            {
                return false;
            }
            if (ImportBooks != null)
            {
                return ImportBooks.Any(b => b.IsISBN13Exists);
            }
            return false;
        }

        public void Focus()
        {
            ViewCore.FocusFirstControl();
        }


        /// <summary>
        /// Blocks on the view's dialog, then closes the reader's connection; the result is always
        /// true, whatever way the dialog was closed.
        /// </summary>
        public bool ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
            dialogResult = true;
            if (import != null)
            {
                import.CloseConnection();
            }

            return dialogResult;
        }



        public ICommand OkCommand
        {
            get { return okCommand; }
        }

        /// <summary>
        /// OK is always enabled and only closes the view; books are saved by the Save command, not
        /// by OK.
        /// </summary>
        private bool CanOKHandler()
        {
            return true;
        }

        private void OKHandler()
        {
            ViewCore.Close();
        }
    }
}
