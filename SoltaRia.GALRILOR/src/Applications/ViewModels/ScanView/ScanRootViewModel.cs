/*
 * Runs a modal wizard that lists files of chosen extensions in a folder, scans each into a
 * ScanBookViewModel, and converts and saves the results into the book database. Navigation goes
 * through WizardStack and CurrentStep. Next and Back move between the folder, extension, settings,
 * progress, result and a second progress view. Entering the first progress view starts ScanMethod,
 * which calls NextMethod itself to reach the results, and from there SaveAll or SaveSelected
 * advance to the last view and run SaveAsync on a background task. Long operations share the cts
 * field: each operation replaces it, and Break or closing the window cancels it, while IsBusy
 * blocks navigation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Applications.Repository;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.GALRILOR.Domain;
using SoltaRia.GALRILOR.Resources;
using SoltaRia.Common;
using AlfaReader.ReaderService.Models;
using NLog;
using DelegateCommand = SoltaRia.Common.DelegateCommand;

// ReSharper disable ForCanBeConvertedToForeach
// ReSharper disable LoopCanBeConvertedToQuery

namespace SoltaRia.GALRILOR.Applications.ViewModels.ScanView
{
    /// <summary>
    /// Non-shared export, so each resolve gets a fresh wizard with its own step, lists and
    /// cancellation source.
    /// </summary>
    [Export(typeof (ScanRootViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ScanRootViewModel : ViewModel<IScanRootWindow>
    {
        private readonly IEntityService entityService;

        private readonly IUserSettingsService settingsService;
        private readonly IQuestionService questionService;

        private bool dialogResult;
        private string text;
        private string subText;
        private SyncObservableCollection<ScanBookViewModel> scanBooks;
        private ContinuousCollection<ScanBookViewModel> selectedBooks;
        private IView activeView;
        private ScanBookViewModel selectedScanBook;
        private FileExtensionViewModel selectedExtension;
        private int selectedDuplicateIndex;
        private int maximum;
        private int progress;
        private bool isBusy;
        private bool isIndeterminate;
        /// <summary>
        /// Starts as Strings.Next and switches to Strings.StartScan on the settings view.
        /// </summary>
        private string nextButtonText = Strings.Next;

        public ObservableCollection<FileExtensionViewModel> ListExtensions { get; set; } =
            new ObservableCollection<FileExtensionViewModel>();

        /// <summary>
        /// CurrentStep indexes this list; NextMethod and BackMethod read the view types in it to
        /// decide when to scan and how far to step back.
        /// </summary>
        public List<IView> WizardStack { get; set; } = new List<IView>();
        /// <summary>
        /// Filled by GetFiles on a background task and read by ScanAsync; cleared at the start of
        /// each scan.
        /// </summary>
        public List<FileInfo> ListFileInfos = new List<FileInfo>();
        /// <summary>
        /// Replaced at the start of each scan and save, and again inside SaveAsync; Break cancels
        /// whichever source is current.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();

        [ImportingConstructor]
        public ScanRootViewModel(IScanRootWindow view, IEntityService entityService,
            IUserSettingsService settingsService, IQuestionService questionService)
            : base(view)
        {
            this.entityService = entityService;
            this.settingsService = settingsService;
            this.questionService = questionService;

            // Commands are created before SelectedDuplicateIndex and UpdateButtons run below,
            // since both raise CanExecuteChanged on them.
            Next = new DelegateCommand(NextMethod, CanNext);
            Back = new DelegateCommand(BackMethod, CanBack);
            Break = new DelegateCommand(BreakMethod, CanBreak);
            SaveAll = new DelegateCommand(SaveAllMethod, CanSaveAll);
            SaveSelected = new DelegateCommand(SaveSelectedMethodAsync, CanSaveSelected);
            SelectionChangedCommand = new SoltaRia.Common.DelegateCommand<IList>(SelectionChanged);

            RemoveDuplicates = new DelegateCommand(RemoveDuplicatesMethod, CanRemoveDuplicates);
            // Shares the duplicate check with RemoveDuplicates, so both are enabled only when some
            // scanned book matches the chosen duplicate kind.
            LinkFiles = new DelegateCommand(LinkFilesMethod, CanRemoveDuplicates);

            Help = new DelegateCommand(HelpMethod);

            RemoveBook = new DelegateCommand(RemoveBookMethod, CanRemove);
            Browse = new DelegateCommand(BrowseMethod);

            // Must exist before Group() runs, which fills its GroupDescriptions; live grouping is
            // requested so groups follow changes to ScanBooks.
            ScanBooksViewSource = new CollectionViewSource {Source = ScanBooks, IsLiveGroupingRequested = true};

            SelectedDuplicateIndex = 0;

            // The order defines the steps: 0 folder, 1 extensions, 2 settings, 3 scan progress, 4
            // results, 5 save progress. The results view must come right after the first progress
            // view.
            WizardStack.Add(ApplicationController.Container.GetExportedValue<ISelectFolderView>());
            WizardStack.Add(ApplicationController.Container.GetExportedValue<ISelectExtensionsView>());
            WizardStack.Add(ApplicationController.Container.GetExportedValue<IScanSettingsView>());
            WizardStack.Add(ApplicationController.Container.GetExportedValue<IScanProgressView>());
            WizardStack.Add(ApplicationController.Container.GetExportedValue<IScanResultView>());
            WizardStack.Add(ApplicationController.Container.GetExportedValue<IScanProgressView>());

            ActiveView = WizardStack[0];
            UpdateButtons();
            ExtensionCtor();
            Group();
            // Closing the window cancels any running scan or save through BreakMethod.
            view.Closing += View_Closing;

            Logger = Log.Logger;
        }

        /// <summary>
        /// Break is enabled only while a scan or save is running.
        /// </summary>
        private bool CanBreak()
        {
            return IsBusy;
        }

        private void BreakMethod()
        {
            // Only requests cancellation; GetFiles, ScanAsync and SaveAsync poll the token and
            // stop at their next check.
            cts.Cancel(false);
        }

        public ICommand RemoveSelected { get; set; }

        public string NextButtonText
        {
            get { return nextButtonText; }
            set
            {
                nextButtonText = value;
                RaisePropertyChanged("NextButtonText");
            }
        }

        #region Commands

        #region RemoveBook

        private bool CanRemove()
        {
            // Needs both a current row and a non-empty multi-selection.
            return SelectedScanBook != null && SelectedScanBooks.Any();
        }

        private void RemoveBookMethod()
        {
            if (SelectedScanBooks.Any())
            {
                // Iterates a copy, so changes to SelectedScanBooks while rows are removed cannot
                // disturb the loop.
                foreach (var scanBook in SelectedScanBooks.ToArray())
                    ScanBooks.Remove(scanBook);
            }
        }

        #endregion

        #region Events

        private void View_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            BreakMethod();
        }

        #endregion

        #region LinkFiles

        public DelegateCommand LinkFiles { get; set; }

        #endregion

        #region RemoveDuplicates

        public DelegateCommand RemoveDuplicates { get; set; }

        #endregion

        #region SelectionChanged

        private void SelectionChanged(IList list)
        {
            var itmes = list?.Cast<ScanBookViewModel>().ToList();
            if (itmes == null)
                return;
            // Skips the reset when the same set of items is reported again, so SelectedScanBooks
            // raises no needless change events. An empty list clears the selection, as after
            // removing the selected rows or deselecting them all.
            if (itmes.Count == SelectedScanBooks.Count && itmes.Intersect(SelectedScanBooks).Count() == itmes.Count)
                return;
            SelectedScanBooks.Clear();
            SelectedScanBooks.AddRange(itmes);
        }

        #endregion

        #endregion

        #region Extension

        /// <summary>
        /// RemoveExtension must be created before the items below, since each item keeps it as its
        /// Remove command.
        /// </summary>
        private void ExtensionCtor()
        {
            AddExtension = new DelegateCommand(AddExtensionMethod);
            RemoveExtension = new SoltaRia.Common.DelegateCommand<FileExtensionViewModel>(RemoveExtensionMethod, CanRemoveExtensionMethod);
            SelectAllExtension = new DelegateCommand(SelectAllExtensionMethod, CanSelectAllExtension);
            UnselectAllExtension = new DelegateCommand(UnselectAllExtensionMethod);

            var setExts = settingsService.Extension.Cast<string>().ToList();
            // Union merges the built-in extensions with those saved in settings and drops exact
            // duplicates; an extension starts checked only if it is in the saved checked list.
            foreach (var ext in BookFactory.AllowedExtensions.ToList().Union(setExts))
                ListExtensions.Add(new FileExtensionViewModel(ext)
                {
                    IsChecked = settingsService.ExtensionChecked.Contains(ext),
                    Remove = RemoveExtension
                });
        }

        private void BrowseMethod()
        {
            // An empty or null folder from the dialog leaves the current folder unchanged.
            var folder = questionService.SelectFolder(settingsService.ScanFolder);
            if (!string.IsNullOrEmpty(folder))
                ScanFolder = folder;
        }

        #region Commands

        public bool IsScanView
        {
            // True on the results view, where Next is disabled and the wizard moves on only
            // through SaveAll or SaveSelected.
            get { return ActiveView is IScanResultView; }
        }

        public bool IsEndView
        {
            // True on the save progress view at index 5.
            get { return CurrentStep == (WizardStack.Count - 1); }
        }

        private void BackMethod()
        {
            // From the results view the wizard steps back two, to the settings view, skipping scan
            // progress, and drops the scanned books: step 4 becomes 2.
            if (ActiveView is IScanResultView)
            {
                CurrentStep = CurrentStep - 2;
                ScanBooks.Clear();
            }
            else
                CurrentStep--;
            ActiveView = WizardStack[CurrentStep];
            UpdateButtons();
            NextButtonText = ActiveView is IScanSettingsView ? Strings.StartScan : Strings.Next;
        }

        private bool CanBack()
        {
            return CurrentStep > 0 && !IsBusy;
        }

        private bool CanNext()
        {
            // Blocked on the last step, while busy, and on the results view.
            return (CurrentStep < WizardStack.Count - 1) && !IsBusy && !IsScanView;
        }

        private void NextMethod()
        {
            // Leaving the extension view writes the list and the checked set to settings, so the
            // scan and later wizard runs use them.
            if (ActiveView is ISelectExtensionsView)
                SaveExtension();
            CurrentStep++;
            ActiveView = WizardStack[CurrentStep];
            // When the step after the new one is the results view, that is on reaching scan
            // progress at index 3, the scan starts. ScanMethod calls NextMethod again when done;
            // this moves to step 4 and does not rescan, because step 5 is not a results view.
            if (WizardStack.Count > (CurrentStep + 1))
                if (WizardStack[CurrentStep + 1] is IScanResultView)
                    ScanMethod();
            if (ActiveView is IScanSettingsView)
                NextButtonText = Strings.StartScan;
            UpdateButtons();
        }

        /// <summary>
        /// Chooses the duplicate kind: 0 ISBN13, 1 full path, 2 MD5. Changing it re-evaluates both
        /// duplicate commands.
        /// </summary>
        public int SelectedDuplicateIndex
        {
            get { return this.selectedDuplicateIndex; }
            set
            {
                this.selectedDuplicateIndex = value;
                RemoveDuplicates.RaiseCanExecuteChanged();
                LinkFiles.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Re-queries the navigation commands and view flags; called after each step change and at
        /// the end of each operation.
        /// </summary>
        private void UpdateButtons()
        {
            Back.RaiseCanExecuteChanged();
            Next.RaiseCanExecuteChanged();
            Break.RaiseCanExecuteChanged();
            RaisePropertyChanged("IsScanView");
            RaisePropertyChanged("IsEndView");
        }

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                RaisePropertyChanged("Text");
            }
        }

        public string SubText
        {
            get { return subText; }
            set
            {
                subText = value;
                RaisePropertyChanged("SubText");
            }
        }

        #region Commands

        public ICommand Help { get; set; }

        private void HelpMethod()
        {
            ApplicationController.Container.GetExportedValue<IHelpService>().OpenHelp(ViewCore);
        }

        public CollectionViewSource ScanBooksViewSource { get; set; }

        /// <summary>
        /// Created on first access; the constructor touches it when building ScanBooksViewSource,
        /// so it exists from then on.
        /// </summary>
        public SyncObservableCollection<ScanBookViewModel> ScanBooks => scanBooks ??
                                                                        (scanBooks =
                                                                            new SyncObservableCollection<ScanBookViewModel
                                                                            >());

        public ContinuousCollection<ScanBookViewModel> SelectedScanBooks => selectedBooks ??
                                                                            (selectedBooks =
                                                                                new ContinuousCollection<ScanBookViewModel
                                                                                >());

        public DelegateCommand UnselectAllExtension { get; set; }
        public DelegateCommand SelectAllExtension { get; set; }
        private SoltaRia.Common.DelegateCommand<FileExtensionViewModel> RemoveExtension { get; set; }
        public ICommand AddExtension { get; set; }

        /// <summary>
        /// Reads and writes the user settings service directly, so the choice carries over to later
        /// wizard runs.
        /// </summary>
        public bool IsScanSubDirectory
        {
            get { return settingsService.IsScanSubDirectory; }
            set
            {
                settingsService.IsScanSubDirectory = value;
                RaisePropertyChanged("IsScanSubDirectory");
            }
        }

        public string ScanFolder
        {
            get { return settingsService.ScanFolder; }
            set
            {
                settingsService.ScanFolder = value;
                RaisePropertyChanged("ScanFolder");
            }
        }

        public ICommand SelectionChangedCommand { get; set; }
        public ICommand Browse { get; set; }
        public ICommand SaveSelected { get; set; }
        public ICommand SaveAll { get; set; }
        /// <summary>
        /// Index of ActiveView in WizardStack; only NextMethod and BackMethod change it.
        /// </summary>
        public int CurrentStep { get; set; }

        public IView ActiveView
        {
            get { return activeView; }
            set
            {
                activeView = value;
                RaisePropertyChanged("ActiveView");
            }
        }

        public DelegateCommand Back { get; set; }
        public DelegateCommand Next { get; set; }
        public DelegateCommand Break { get; set; }

        public bool ShowDialog(IShellView owner)
        {
            ViewCore.ShowDialog(owner);
            return dialogResult;
        }

        public ICommand RemoveBook { get; set; }

        public ScanBookViewModel SelectedScanBook
        {
            get { return selectedScanBook; }
            set
            {
                selectedScanBook = value;
                RaisePropertyChanged("SelectedScanBook");
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public FileExtensionViewModel SelectedExtension
        {
            get { return selectedExtension; }
            set
            {
                selectedExtension = value;
                RaisePropertyChanged("SelectedExtension");
                // The remove command's availability depends on the selected extension, so it is
                // re-queried on every change.
                RemoveExtension.RaiseCanExecuteChanged();
            }
        }

        //Extensions
        public void SaveExtension()
        {
            // Both setting lists are rebuilt from scratch, so removed extensions disappear from
            // settings, and then the settings are saved.
            settingsService.Extension.Clear();
            foreach (var ext in ListExtensions)
            {
                settingsService.Extension.Add(ext.Name);
            }
            settingsService.ExtensionChecked.Clear();
            foreach (var ext in ListExtensions.Where(e => e.IsChecked).ToList())
            {
                settingsService.ExtensionChecked.Add(ext.Name);
            }
            settingsService.Save();
        }

        public void AddExtensionMethod()
        {
            var extView = ApplicationController.Container.GetExportedValue<IAddExtensionView>();
            var addForm = new AddExtensionViewModel(extView);
            if (addForm.ShowDialog(View))
            {
                // Dots are trimmed from both ends and the name is lower-cased before one dot is
                // added in front: "..PDF" becomes ".pdf". A name already in the list is not added
                // again.
                var name = addForm.ExtensionName.Trim('.');
                var newext = new FileExtensionViewModel("." + name.ToLower()) { IsChecked = true, Remove = RemoveExtension };
                if (ListExtensions.All(e => e.Name != newext.Name))
                    ListExtensions.Add(newext);
            }
        }

        public void RemoveExtensionMethod(FileExtensionViewModel ext)
        {
            ListExtensions.Remove(ext);
        }

        public bool CanRemoveExtensionMethod(FileExtensionViewModel ext)
        {
            return ext != null;
        }

        public void SelectAllExtensionMethod()
        {
            foreach (var ext in ListExtensions)
                ext.IsChecked = true;
        }

        public bool CanSelectAllExtension()
        {
            // Enabled while at least one extension is unchecked; false for an empty list, where 0
            // equals 0.
            return ListExtensions.Count(e => e.IsChecked) != ListExtensions.Count;
        }

        public void UnselectAllExtensionMethod()
        {
            foreach (var ext in ListExtensions)
                ext.IsChecked = false;
        }

        public bool CanUnselectAllExtension()
        {
            // True only when every extension is checked, and also for an empty list.
            return ListExtensions.Count(e => e.IsChecked) == ListExtensions.Count;
        }

        /// <summary>
        /// Started from NextMethod. The file listing and the scan run through Task.Factory.StartNew
        /// and are awaited in order, so Maximum is set only after the listing is complete.
        /// </summary>
        private async void ScanMethod()
        {
            TaskbarUtility.SetProgressState(TaskbarProgressBarStatus.Normal);

            // A fresh source, so a cancel from an earlier operation does not stop this scan.
            cts = new CancellationTokenSource();
            IsBusy = true;
            ListFileInfos.Clear();

            await Task.Factory.StartNew(() =>
            {
                ListFileInfos.Clear();
                ScanBooks.Clear();
            });

            Progress = 0;
            // With an empty or missing folder nothing is scanned, but NextMethod below still moves
            // to the results view, which is then empty.
            if (CanScan())
            {
                Text = Strings.GetFilesList;
                SubText = string.Empty;
                // Notifications on ScanBooks stay suspended across listing and scanning, and are
                // resumed only after ScanAsync returns.
                ScanBooks.SuspendNotifications();
                await Task.Factory.StartNew(GetFiles);

                // Counts every listed file, including files ScanAsync may skip.
                Maximum = ListFileInfos.Count;

                await Task.Factory.StartNew(ScanAsync);

                ScanBooks.ResumeNotifications();
            }
            // Moves from scan progress to results, also after a cancel; IsBusy is cleared only
            // afterwards.
            NextMethod();
            IsBusy = false;

            TaskbarUtility.SetProgressState(TaskbarProgressBarStatus.NoProgress);
        }

        public void GetFiles()
        {
            var fi = new DirectoryInfo(ScanFolder);

            // The folder is listed once for each checked extension, and each listing keeps only
            // files with that extension, compared without case. With ".pdf" and ".epub" checked
            // the folder is read twice, and "a.PDF" is kept on the first pass. Cancellation is
            // checked between extensions.
            foreach (var ext in ListExtensions.Where(e => e.IsChecked).ToList())
            {
                if (cts.IsCancellationRequested)
                    return;
                try
                {
                    var files = fi.GetFiles("*.*",
                        IsScanSubDirectory ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

                    ListFileInfos.AddRange(
                        files.Where(file => (file.Attributes & FileAttributes.Directory) == 0)
                            .Where(file =>
                                !string.IsNullOrEmpty(file.Extension) && file.Extension.ToLower()==ext.Name.ToLower()));
                }
                catch (Exception ex)
                {
                    // A failed listing is logged and the next extension is still tried.
                    Logger?.Error("Get files from '" + ScanFolder + "' exception:" + Environment.NewLine + ex.Message);
                }
            }
        }

        private void ScanAsync()
        {
            foreach (var file in ListFileInfos)
            {
                if (cts.IsCancellationRequested)
                    return;

                // With SkipFiles on, a file whose full path matches a stored book file's location,
                // ignoring case, is skipped and does not advance Progress. So Progress can end
                // below Maximum: 10 listed files with 3 known ones end at 7 of 10.
                if (!settingsService.SkipFiles ||
                    !entityService.SyncBookFiles.Any(
                        b => string.Compare(b.BookLocation, file.FullName,
                            StringComparison.InvariantCultureIgnoreCase) == 0))
                {
                    Logger?.Info("Scan file '" + file.FullName + "'");
                    // Display updates are dispatched, since this loop runs on a background task.
                    DispatchService.Dispatch(() =>
                    {
                        SubText = string.Format(Strings.ScanningFormat, Progress + 1, Maximum);
                        Text = Path.GetFileName(file.FullName);
                        TaskbarUtility.SetProgressValue(Progress + 1, Maximum);
                    });
                    try
                    {
                        // If any step for this file fails, an error is shown and the scan goes on
                        // with the next file; Progress still advances.
                        var book = new ScanBookViewModel(ViewCore);
                        book.InitScanViewModel(file.FullName, file.Length);
                        book.Scan();
                        book.SetDefaultParametres();
                        ScanBooks.Add(book);
                    }
                    catch (Exception ex)
                    {
                        ApplicationController.ShowError(
                            string.Format("{0}:{1}'{2}'{3}{4}", Strings.ErrorScanFile, Environment.NewLine, file,
                                Environment.NewLine, ex.Message));
                    }
                    Progress++;
                }
            }
        }

        public int Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        public int Maximum
        {
            get { return maximum; }
            set
            {
                maximum = value;
                RaisePropertyChanged("Maximum");
            }
        }

        private bool CanScan()
        {
            return !string.IsNullOrEmpty(ScanFolder) && Directory.Exists(ScanFolder);
        }

        private bool CanSaveSelected()
        {
            return SelectedScanBooks.Any();
        }

        private async void SaveSelectedMethodAsync()
        {
            // New source for this save; a Break before SaveAsync reaches its check makes it return
            // false without converting.
            cts = new CancellationTokenSource();
            IsBusy = true;
            Maximum = 0;
            Progress = 0;
            Text = Strings.Processingddd;
            SubText = string.Empty;
            // The selection is copied before NextMethod changes the view and before the save
            // removes converted books from ScanBooks.
            var books = SelectedScanBooks.ToList();
            NextMethod();
            await Task.Factory.StartNew(() => SaveAsync(books));
            IsBusy = false;
            // Progress here is the number of books converted by SaveAsync.
            Text = string.Format(Strings.ScanComplete, Progress);
            UpdateButtons();
        }

        private bool CanSaveAll()
        {
            return ScanBooks.Any();
        }

        private async void SaveAllMethod()
        {
            cts = new CancellationTokenSource();
            IsBusy = true;
            Maximum = 0;
            Progress = 0;
            DispatchService.Dispatch(() =>
            {
                Text = Strings.Processingddd;
                SubText = string.Empty;
            });
            NextMethod();

            // Saves a snapshot of every scanned book, because ScanBooks shrinks as each book is
            // converted.
            var ret = await Task.Factory.StartNew(() => SaveAsync(ScanBooks.ToList()));
            IsBusy = false;
            // Shows the converted count when SaveAsync reports a successful save, and the cancel
            // text otherwise.
            Text = ret ? string.Format(Strings.ScanComplete, Progress) : Strings.CancelOperation;
            UpdateButtons();
        }

        public bool SaveAsync(List<ScanBookViewModel> books)
        {
            // An empty list returns false at once, as does a cancel requested after the calling
            // command created its source.
            if ((books != null) && !books.Any()) return false;
            if (cts.IsCancellationRequested) return false;
            var isSaved = false;
            TaskbarUtility.SetProgressState(TaskbarProgressBarStatus.Normal);

            // A second fresh source; from here on, Break cancels the conversion below through
            // cts.Token.
            cts = new CancellationTokenSource();
            Maximum = books.Count;
            var addedBooks = new List<Book>();
            entityService.SuspendNotifications();
            ScanBooks.SuspendNotifications();
            var converter = new ScanBookViewModelConverter { Logger = Logger };
            // Runs once for each converted book, unless cancel has been requested. It removes the
            // source from ScanBooks, counts progress and stores books in batches of BatchSizeSave.
            // With 50, a batch is added and saved at 50, 100 and so on, and the rest are saved
            // after the conversion.
            converter.BookConverted += (delbook, book) =>
            {
                if (cts.Token.IsCancellationRequested)
                {
                    return;
                }

                if (book != null)
                    addedBooks.Add(book);
                ScanBooks.Remove(delbook);
                Progress++;
                SubText = string.Format(Strings.ConvertingFormat, Progress, Maximum);
                TaskbarUtility.SetProgressValue(Progress, Maximum);
                Text = Path.GetFileName(delbook.FileName);

                if (Progress % settingsService.BatchSizeSave != 0)
                    return;
                SubText = string.Format(Strings.SavingBooksFormat, addedBooks.Count);
                Text = Strings.Savingddd;
                IsIndeterminate = true;
                ApplicationController.Container.GetExportedValue<IEntityService>().BooksRepository.AddRange(addedBooks);
                isSaved = BookController.Save();
                addedBooks.Clear();
                // A garbage collection is started on a background task after each batch.
                Task.Factory.StartNew(ApplicationController.GarbageCollectorStart);
                IsIndeterminate = false;
            };
            // Returns before the leftover books below are added; it takes the token so that it can
            // stop early.
            converter.GroupAndConvertScanBooks(books, null, cts.Token);
            entityService.BooksRepository.AddRange(addedBooks);
            SubText = string.Format(Strings.SavingBooksFormat, addedBooks.Count);
            Text = Strings.Savingddd;
            IsIndeterminate = true;
            // On cancel the database is rolled back instead of saved; isSaved then keeps the
            // result of the last batch save, or false if no batch was saved.
            if (cts.IsCancellationRequested)
            {
                ApplicationController.Container.GetExportedValue<IEntityController>().RollBackDatabase();
            }
            else
                isSaved = BookController.Save();
            // Resumed in the reverse order of suspension.
            ScanBooks.ResumeNotifications();
            entityService.ResumeNotifications();

            TaskbarUtility.SetProgressState(TaskbarProgressBarStatus.NoProgress);

            return isSaved;
        }

        public bool IsIndeterminate
        {
            get { return isIndeterminate; }
            set
            {
                isIndeterminate = value;
                RaisePropertyChanged("IsIndeterminate");
            }
        }

        #endregion

        public int ScanSelectedGroupIndex
        {
            get { return settingsService.ScanSelectedGroupIndex; }
            set
            {
                settingsService.ScanSelectedGroupIndex = value;
                RaisePropertyChanged("ScanSelectedGroupIndex");
                // Changing the group choice, or turning grouping on or off, regroups the result
                // list at once.
                Group();
            }
        }

        public bool IsGroupScanBooks
        {
            get { return settingsService.IsGroupScanBooks; }
            set
            {
                settingsService.IsGroupScanBooks = value;
                RaisePropertyChanged("IsGroupScanBooks");
                Group();
            }
        }

        public Logger Logger { get; private set; }

        private void Group()
        {
            // Old grouping is cleared first. With grouping off, or an index outside 0 to 3, the
            // list stays ungrouped.
            ScanBooksViewSource.GroupDescriptions.Clear();
            if (!IsGroupScanBooks)
                return;
            switch (settingsService.ScanSelectedGroupIndex)
            {
                case 0:
                    ScanBooksViewSource.GroupDescriptions.Add(new PropertyGroupDescription("SelectedISBN13"));
                    break;
                case 1:
                    ScanBooksViewSource.GroupDescriptions.Add(new PropertyGroupDescription("Title"));
                    break;
                case 2:
                    ScanBooksViewSource.GroupDescriptions.Add(new PropertyGroupDescription("FileNameWithoutExtension"));
                    break;
                case 3:
                    ScanBooksViewSource.GroupDescriptions.Add(new PropertyGroupDescription("Album"));
                    break;
            }
        }

        #region Methods

        public void RemoveDuplicatesMethod()
        {
            // Each case copies the matches with ToList before removing them, since ScanBooks
            // cannot change while it is being enumerated.
            switch (SelectedDuplicateIndex)
            {
                case 0:
                    foreach (var book in ScanBooks.Where(b => b.IsISBN13Exist).ToList())
                        ScanBooks.Remove(book);
                    break;
                case 1:
                    foreach (var book in ScanBooks.Where(b => b.IsFullPathExist).ToList())
                        ScanBooks.Remove(book);
                    break;
                case 2:
                    foreach (var book in ScanBooks.Where(b => b.IsMD5Exists).ToList())
                        ScanBooks.Remove(book);
                    break;
            }
        }

        public void LinkFilesMethod()
        {
            // The linking runs as DoWork of a modal, indeterminate progress dialog that has no
            // cancel button.
            var progress = new ProgressViewModel(ApplicationController.Container.GetExportedValue<IProgressView>())
            {
                Text = Strings.Savingddd,
                IsIndeterminate = true,
                IsCancelVisible = false,
                DoWork = LinkFilesProcess
            };
            progress.ShowDialog(View);
        }

        public void LinkFilesProcess()
        {
            var isSave = false;
            
            // Each scanned book flagged as a duplicate of the chosen kind updates stored records.
            // ISBN13 adds a new file record to every stored book with the same ISBN13. Full path
            // updates path and size of file records at that location. MD5 points file records with
            // the same hash at the scanned path and size.
            switch (SelectedDuplicateIndex)
            {
                case 0:
                    foreach (var scanbook in ScanBooks.Where(b => b.IsISBN13Exist).ToList())
                    {
                        foreach (
                            var book in
                                entityService.SyncBooks.Where(
                                    b =>
                                        !string.IsNullOrEmpty(b.ISBN13) &&
                                        string.CompareOrdinal(b.ISBN13, scanbook.SelectedISBN13) == 0))
                        {
                            var bm = new BookManager(book);

                            var bookFile = BookManager.CreateBookFile(scanbook.FilePath, scanbook.MD5, scanbook.Size);
                            // A null file record adds nothing, but the book still counts as
                            // changed.
                            if (bookFile != null)
                                bm.AddBookFile(bookFile);
                            isSave = true;
                        }
                    }
                    break;
                case 1:
                    foreach (var scanbook in ScanBooks.Where(b => b.IsFullPathExist).ToList())
                    {
                        foreach (
                            var bookFile in
                                entityService.SyncBookFiles.Where(
                                    b =>
                                        !string.IsNullOrEmpty(b.BookLocation) &&
                                        string.Equals(b.BookLocation, scanbook.FilePath,
                                            StringComparison.InvariantCultureIgnoreCase)))
                        {
                            BookManager.ChangePathBookFile(scanbook.FilePath, bookFile, scanbook.Size);
                            isSave = true;
                        }
                    }
                    break;
                case 2:
                    foreach (var scanbook in ScanBooks.Where(b => b.IsMD5Exists).ToList())
                    {
                        foreach (
                            var bookFile in
                                entityService.SyncBookFiles.Where(
                                    b =>
                                        !string.IsNullOrEmpty(b.MD5) &&
                                        string.CompareOrdinal(b.MD5, scanbook.MD5) == 0))
                        {
                            BookManager.ChangePathBookFile(scanbook.FilePath, bookFile, scanbook.Size);
                            isSave = true;
                        }
                    }
                    break;
            }
            // Saves once, and only if at least one stored record matched.
            if (isSave)
                BookManager.Save();
        }

        private bool CanRemoveDuplicates()
        {
            // ReSharper disable once SwitchStatementMissingSomeCases
            switch (SelectedDuplicateIndex)
            {
                case 0:
                    // An index outside 0 to 2 disables both duplicate commands.
                    return ScanBooks?.Any(b => b.IsISBN13Exist) ?? false;
                case 1:
                    return ScanBooks?.Any(b => b.IsFullPathExist) ?? false;
                case 2:
                    return ScanBooks?.Any(b => b.IsMD5Exists) ?? false;
                default:
                    return false;
            }
        }

        #endregion
    }
}
