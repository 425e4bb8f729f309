/*
 * Drives a modal import wizard that takes the user from choosing a source (Calibre, Google XML,
 * CSV text or a GALRILOR database) through file selection, a scan, a result list and a save.
 * WizardStack holds the pages in order and CurrentStep indexes it. The ImportX commands insert a
 * source-specific selection page at index 1, and BackMethod removes it again on returning to the
 * start. Browse creates the IImport provider, Next runs ImportAsync to fill ImportBooks, and
 * SaveAll or SaveSelected hand books to ConvertAndSaveAsync, which converts them through the
 * provider and saves them in batches. The cts field is shared by these jobs, so Break or closing
 * the window cancels whichever job is current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Waf.Applications;
using System.Windows.Input;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.GALRILOR.Domain;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Resources;
using DelegateCommand = SoltaRia.Common.DelegateCommand;

namespace SoltaRia.GALRILOR.Applications.ViewModels.Import
{
	[Export(typeof(ImportRootViewModel)), PartCreationPolicy(CreationPolicy.NonShared)]
	public class ImportRootViewModel : ViewModel<IImportRootWindow>
	{
		private bool dialogResult;
		private readonly IEntityService entityService;
		private readonly IUserSettingsService settingService;
		private readonly IQuestionService questionService;
		private IView activeView;
		private ObservableCollection<CsvColumn> csvTemplate;
		private string dataBasePath;
		private string nextButtonText;
		private string text;
		private string subText;
		private bool isBusy;
		private int progress;
		private int maximum;
		/// <summary>
		/// Replaced at the start of each import, conversion and save job, so BreakMethod cancels
		/// only the job that created the latest source.
		/// </summary>
		private CancellationTokenSource cts;
		private bool isIndeterminate;
		private SyncObservableCollection<ImportBook> selectedBooks;

		/// <summary>
		/// Null until Browse succeeds for a source that builds a provider; ImportAsync and
		/// ConvertAsync return without work while it is null.
		/// </summary>
		private IImport importProvider;

		#region Commands

		public ICommand SetRight { get; set; }
		public ICommand SetLeft { get; set; }
		public ObservableCollection<CsvColumn> SelectedLeft { get; set; } = new ObservableCollection<CsvColumn>();
		public ObservableCollection<CsvColumn> SelectedRight { get; set; } = new ObservableCollection<CsvColumn>();
		public ICommand SelectionRightChangedCommand { get; set; }
		public ICommand SelectionLeftChangedCommand { get; set; }
		public ICommand Help { get; set; }
		public ICommand ImportGalrilor { get; set; }
		public ICommand LoadPreview { get; set; }
		public ICommand ImportCsv { get; set; }
		public ICommand ImportGoogle { get; set; }
		/// <summary>
		/// After an ImportX command this reads start, selection, scan progress, results, save
		/// progress, so CurrentStep runs from 0 to 4.
		/// </summary>
		public List<IView> WizardStack { get; set; } = new List<IView>();
		public SyncObservableCollection<ImportBook> ImportBooks { get; private set; } = new SyncObservableCollection<ImportBook>();
		public SyncObservableCollection<ImportBook> SelectedBooks { get; private set; } = new SyncObservableCollection<ImportBook>();
		/// <summary>
		/// Columns still available for the CSV mapping, copied once from
		/// BooksParameters.CsvTemplate on first read; SelectedCsvTemplate holds the chosen columns
		/// in the order passed to the parser.
		/// </summary>
		public ObservableCollection<CsvColumn> CsvTemplate => csvTemplate ?? (csvTemplate = new ObservableCollection<CsvColumn>(BooksParameters.CsvTemplate));
		public ObservableCollection<CsvColumn> SelectedCsvTemplate { get; set; } = new ObservableCollection<CsvColumn>();
		public DelegateCommand Next { get; set; }
		public DelegateCommand Break { get; set; }
		public DelegateCommand RemoveSelected { get; set; }
		public ICommand SelectionChangedCommand { get; set; }
		public DelegateCommand SaveSelected { get; set; }
		public DelegateCommand SaveAll { get; set; }
		public int Total { get; set; }
		public ImportEnum ImportEnum { get; set; }
		public int CurrentStep { get; set; }
		public DelegateCommand Back { get; set; }
		public DelegateCommand ShowOptions { get; set; }
		public ICommand Browse { get; set; }
		public DelegateCommand ImportCalibre { get; set; }

		#endregion

		#region Properties

		public IView ActiveView
		{
			get => activeView;
			set
			{
				activeView = value;
				RaisePropertyChanged(nameof(ActiveView));
			}
		}

		public string SelectFileText
		{
			get
			{
				// Galrilor and BookCat sources get an empty prompt.
				switch (ImportEnum)
				{
					case ImportEnum.Calibre:
						return Strings.PathImportingDB;
					case ImportEnum.Text:
						return Strings.TextFileImported;
					case ImportEnum.Google:
						return Strings.PathGoogleLibraryXML;
					default:
						return string.Empty;
				}
			}
		}

		private void ShowOptionshMethod()
		{
			ApplicationController.Container.GetExportedValue<ShellViewModel>().ShowOptionsWindow(4);
		}

		/// <summary>
		/// Must follow any change of ActiveView, CurrentStep or IsBusy, because the property
		/// setters do not re-evaluate the commands' CanExecute results or IsResultView.
		/// </summary>
		private void UpdateButtons()
		{
			Back.RaiseCanExecuteChanged();
			Next.RaiseCanExecuteChanged();
			Break.RaiseCanExecuteChanged();
			RaisePropertyChanged(nameof(IsResultView));
			ImportCalibre.RaiseCanExecuteChanged();
		}
		public bool IsResultView => ActiveView is IImportResultView;
		public bool ShowDialog(IShellView owner)
		{
			ViewCore.ShowDialog(owner);
			return dialogResult;
		}

		private bool CanRemoveSelected()
		{
			return SelectedBooks.Any();
		}

		/// <summary>
		/// Notifications are suspended so the list view refreshes once after all selected books are
		/// removed, not once per book.
		/// </summary>
		private void RemoveSelectedMethod()
		{
			ImportBooks.SuspendNotifications();
			var temp = SelectedBooks.ToArray();
			foreach (var item in temp)
				ImportBooks.Remove(item);
			ImportBooks.ResumeNotifications();
		}

		public IImport ImportProvider
		{
			get => importProvider;
			set
			{
				importProvider = value;
				RaisePropertyChanged(nameof(ImportProvider));
			}
		}

		public string DataBasePath
		{
			get => dataBasePath;
			set
			{
				dataBasePath = value;
				RaisePropertyChanged(nameof(DataBasePath));
			}
		}

		public string NextButtonText
		{
			get => nextButtonText;
			set
			{
				nextButtonText = value;
				RaisePropertyChanged(nameof(NextButtonText));
			}
		}

		public int Progress
		{
			get => progress;
			set
			{
				progress = value;
				RaisePropertyChanged(nameof(Progress));
			}
		}

		public int Maximum
		{
			get => maximum;
			set
			{
				maximum = value;
				RaisePropertyChanged(nameof(Maximum));
			}
		}

		public string Text
		{
			get => text;
			set
			{
				text = value;
				RaisePropertyChanged(nameof(Text));
			}
		}

		public string SubText
		{
			get => subText;
			set
			{
				subText = value;
				RaisePropertyChanged(nameof(SubText));
			}
		}

		public bool IsBusy
		{
			get => isBusy;
			set
			{
				isBusy = value;
				RaisePropertyChanged(nameof(IsBusy));
			}
		}

		public bool IsIndeterminate
		{
			get => isIndeterminate;
			set
			{
				isIndeterminate = value;
				RaisePropertyChanged(nameof(IsIndeterminate));
			}
		}

		/// <summary>
		/// Replaces SelectedBooks with the items the list view reports as selected; a null list
		/// leaves the current selection untouched.
		/// </summary>
		private void SelectionChanged(IList list)
		{
			if (list == null)
				return;
			SelectedBooks.Clear();
			SelectedBooks.AddRange(list.Cast<ImportBook>());
		}

		private bool CanSaveSelected()
		{
			return SelectedBooks.Any();
		}

		private bool CanSaveAll()
		{
			return ImportBooks.Any();
		}

		#endregion
		#region ProgressJob


		/// <summary>
		/// Fed by the provider's ProgressChanged event only while ConvertAsync runs; the taskbar
		/// bar is scaled against Maximum, which ConvertAndSaveAsync sets to the number of books.
		/// </summary>
		private void ProgressChanged(ProgressArgs args)
		{
			Progress = args.Progress;
			Text = args.Text;
			SubText = args.SubText;
			TaskbarUtility.SetProgressValue(Progress, Maximum);
		}

		/// <summary>
		/// Fills ImportBooks from the chosen source; with SkipBooks on, books whose ISBN-13 already
		/// exists are left out. The buttons are refreshed by the NextMethod call that follows this
		/// method, not here.
		/// </summary>
		private async Task ImportAsync()
		{
			if (ImportProvider == null)
				return;
			TaskbarUtility.SetProgressState(TaskbarProgressBarStatus.Normal);
			cts = new CancellationTokenSource();
			Text = Strings.Processingddd;
			IsBusy = true;
			IsIndeterminate = true;
			ImportBooks.Clear();
			var books = await ImportProvider.ImportBooksAsync(cts, entityService, SelectedCsvTemplate);
			ImportBooks.SuspendNotifications();
			ImportBooks.AddRange(settingService.SkipBooks ? books.Where(b => !b.IsISBN13Exists) : books);
			ImportBooks.ResumeNotifications();
			IsBusy = false;
			IsIndeterminate = false;
		}

		private async void SaveSelectedMethodAsync()
		{
			await ConvertAndSaveAsync(SelectedBooks.ToList());
		}

		private async void SaveAllMethod()
		{
			await ConvertAndSaveAsync(ImportBooks.ToList());
		}

		/// <summary>
		/// Advances to the save progress page, converts the books through the provider, then adds
		/// and saves them in batches of BatchSizeSave. Entity notifications stay suspended for the
		/// whole run and are resumed before the buttons refresh.
		/// </summary>
		private async Task ConvertAndSaveAsync(ICollection<ImportBook> books)
		{
			cts = new CancellationTokenSource();
			IsBusy = true;
			Maximum = books.Count;
			Progress = 0;
			Total = 0;
			Text = Strings.Processingddd;
			SubText = string.Empty;
			// Moves from the results page to the save progress page before any work starts.
			NextMethod();

			entityService.SuspendNotifications();
			// ConvertAsync replaces cts, so the cancellation checks below read the source it
			// created, which is also the one Break cancels.
			List<Book> saveBooks = await ConvertAsync(books);

			bool isSaved = false;
			List<Book> savingBooks = new List<Book>();
			IsIndeterminate = true;
			SubText = string.Empty;
			Text = Strings.Savingddd;

			int i = 0;
			var totalCount = saveBooks.Count;

			// Break stops before the next book, so no further batch is saved.
			for (int j = 0; j < saveBooks.Count && !cts.IsCancellationRequested; j++)
			{
				var book = saveBooks[j];
				savingBooks.Add(book);

				// Assumes BatchSizeSave is positive. With 250 books and a batch of 100, saves
				// happen at i=100 and i=200, and the remaining 50 are handled after the loop.
				if (++i % settingService.BatchSizeSave == 0)
				{
					// Shows the batch size over the books not yet saved: with 250 books and
					// batches of 100, the first batch reads 100/250 and the second 100/150,
					// because 200 exceeds the batch size and 250-(200-100)=150.
					SubText = string.Format(Strings.SavingBooksFormat, savingBooks.Count
					                                                   + (i > settingService.BatchSizeSave
						                                                      ? $"/{totalCount - (i - settingService.BatchSizeSave)}"
						                                                      : $"/{totalCount}"));

					// Full batches go through the container's IEntityService; the remainder after
					// the loop goes through the injected entityService.
					ApplicationController.Container.GetExportedValue<IEntityService>().BooksRepository.AddRange(savingBooks);

					isSaved = await Task.Run(() => BookController.Save());

					savingBooks.Clear();
					await Task.Factory.StartNew(ApplicationController.GarbageCollectorStart);
				}
			}

			// Books after the last full batch, fewer than BatchSizeSave, are added here; with 250
			// books and batches of 100 this is 50.
			SubText = string.Format(Strings.SavingBooksFormat, savingBooks.Count);
			await Task.Factory.StartNew(() => entityService.BooksRepository.AddRange(savingBooks));

			// Cancel while saving rolls back unsaved changes, so only books from batches already
			// saved remain, and the run is reported as cancelled.
			if (cts.IsCancellationRequested)
				ApplicationController.Container.GetExportedValue<IEntityController>().RollBackDatabase();
			else
				isSaved = await Task.Run(() => BookController.Save());

			SubText = string.Empty;
			// Total comes from ConvertAsync and counts the books the provider marked as imported.
			Text = isSaved && !cts.IsCancellationRequested ? string.Format(Strings.ImportComplete, Total) : Strings.CancelOperation;

			IsBusy = false;
			IsIndeterminate = false;

			entityService.ResumeNotifications();
			UpdateButtons();

			TaskbarUtility.SetProgressState(TaskbarProgressBarStatus.NoProgress);
		}

		/// <summary>
		/// After conversion, every ImportBook flagged IsImported is counted into Total and removed
		/// from ImportBooks, so the result list keeps only books that were not imported. The count
		/// covers the whole list, not only the books passed in. The progress handler is attached
		/// only for the duration of the conversion.
		/// </summary>
		private async Task<List<Book>> ConvertAsync(ICollection<ImportBook> books)
		{
			if (ImportProvider == null)
				return new List<Book>();

			cts = new CancellationTokenSource();
			ImportProvider.ProgressChanged += ProgressChanged;
			var coverts = await ImportProvider.ConvertAsync(cts, entityService, books);
			ImportProvider.ProgressChanged -= ProgressChanged;

			ImportBooks.SuspendNotifications();
			Total = ImportBooks.Count(b => b.IsImported);
			foreach (var item in ImportBooks.Where(b => b.IsImported).ToArray())
				ImportBooks.Remove(item);
			ImportBooks.ResumeNotifications();
			return coverts;
		}

		#endregion

		/// <summary>
		/// Commands that have a CanExecute predicate rely on UpdateButtons to refresh. Closing is
		/// hooked so that closing the window cancels a running job.
		/// </summary>
		[ImportingConstructor]
		public ImportRootViewModel(IImportRootWindow view, IEntityService entityService,
			IUserSettingsService settingService, IQuestionService questionService)
			: base(view)
		{
			this.entityService = entityService;
			this.settingService = settingService;
			this.questionService = questionService;

			ImportCalibre = new DelegateCommand(ImportCalibreMethod);
			ImportGoogle = new DelegateCommand(ImportGoogleMethod);
			ImportCsv = new DelegateCommand(ImportCsvMethod);
			ImportGalrilor = new DelegateCommand(ImportGalrilorMethod);
			Browse = new DelegateCommand(BrowseMethod);
			Next = new DelegateCommand(NextMethod, CanNext);
			Break = new DelegateCommand(BreakMethod, CanBreak);
			Back = new DelegateCommand(BackMethod, CanBack);
			ShowOptions = new DelegateCommand(ShowOptionshMethod, CanShowOptions);
			LoadPreview = new DelegateCommand(LoadPreviewCsv);
			SaveAll = new DelegateCommand(SaveAllMethod, CanSaveAll);
			SaveSelected = new DelegateCommand(SaveSelectedMethodAsync, CanSaveSelected);
			SelectionChangedCommand = new DelegateCommand<IList>(SelectionChanged);
			RemoveSelected = new DelegateCommand(RemoveSelectedMethod, CanRemoveSelected);
			Help = new DelegateCommand(HelpMethod);
			SelectionLeftChangedCommand = new DelegateCommand<IEnumerable>(SelectionLeftChanged);
			SelectionRightChangedCommand = new DelegateCommand<IEnumerable>(SelectionRightChanged);
			SetLeft = new DelegateCommand(SetLeftMethod, CanSetLeft);
			SetRight = new DelegateCommand(SetRightMethod, CanSetRight);

			WizardStack.Add(ApplicationController.Container.GetExportedValue<IImportStartView>());
			WizardStack.Add(ApplicationController.Container.GetExportedValue<IScanProgressView>());
			WizardStack.Add(ApplicationController.Container.GetExportedValue<IImportResultView>());

			WizardStack.Add(ApplicationController.Container.GetExportedValue<IScanProgressView>());

			ActiveView = WizardStack[0];

			view.Closing += View_Closing;
		}

		private bool CanSetRight()
		{
			return SelectedLeft.Any();
		}

		/// <summary>
		/// Puts the columns chosen in the selected list back at the front of the available list and
		/// drops them from SelectedCsvTemplate; once Browse has hooked that collection, the removal
		/// reloads the CSV preview.
		/// </summary>
		private void SetRightMethod()
		{
			CsvTemplate.InsertToStartRange(SelectedLeft);
			SelectedCsvTemplate.RemoveRange(SelectedLeft);
		}

		private bool CanSetLeft()
		{
			return SelectedRight.Any();
		}

		/// <summary>
		/// Appends the columns chosen in the available list to the end of SelectedCsvTemplate,
		/// which also reloads the preview once it is hooked.
		/// </summary>
		private void SetLeftMethod()
		{
			SelectedCsvTemplate.AddRange(SelectedRight);
			CsvTemplate.RemoveRange(SelectedRight);
		}

		private void SelectionRightChanged(IEnumerable list)
		{
			if (list == null)
				return;

			SelectedRight.Clear();
			// Duplicates and nulls from the view's selection are dropped before the move commands
			// use them.
			var ls = list.Cast<CsvColumn>().Distinct().Where(b => b != null).ToList();
			SelectedRight.AddRange(ls);
		}

		private void SelectionLeftChanged(IEnumerable list)
		{
			if (list == null)
				return;

			SelectedLeft.Clear();

			var ls = list.Cast<CsvColumn>().Distinct().Where(b => b != null).ToList();

			SelectedLeft.AddRange(ls);
		}

		#region Methods

		/// <summary>
		/// Only Calibre, CSV text and Google sources have a help page; other kinds do nothing.
		/// </summary>
		private void HelpMethod()
		{
			switch (ImportEnum)
			{
				case ImportEnum.Calibre:
					ApplicationController.Container.GetExportedValue<IHelpService>().OpenHelp("http://help.example/help/import_calibre");
					break;

				case ImportEnum.Text:
					ApplicationController.Container.GetExportedValue<IHelpService>().OpenHelp("http://help.example/help/import_csv");
					break;

				case ImportEnum.Google:
					ApplicationController.Container.GetExportedValue<IHelpService>().OpenHelp("http://help.example/help/import_google_books");
					break;
				default:
					return;
			}
		}

		/// <summary>
		/// Reparses the chosen file with the current column mapping and rebuilds the grid columns
		/// when the CSV page is active. It does nothing for other providers or before a CSV file is
		/// chosen.
		/// </summary>
		private void LoadPreviewCsv()
		{
			if (ImportProvider is ImportCsvProvider provider)
			{
				(ActiveView as IImportCsvView)?.CreateColumns(SelectedCsvTemplate);

				ImportBooks.Clear();
				var books = provider.ParseCsvFile(true, null, SelectedCsvTemplate);
				ImportBooks.AddRange(books);
			}
		}

		private bool CanShowOptions()
		{
			// Options are offered only on the results page of a Google import.
			return ActiveView is IImportResultView && ImportEnum == ImportEnum.Google;
		}

		/// <summary>
		/// Next needs a chosen path, so on the selection page it stays disabled until Browse
		/// returns one. On the results page, saving goes through SaveAll or SaveSelected instead.
		/// </summary>
		private bool CanNext()
		{
			return CurrentStep < WizardStack.Count - 1 && !IsBusy && !string.IsNullOrEmpty(DataBasePath)
			       && !(ActiveView is IImportResultView);
		}

		/// <summary>
		/// Runs on every close attempt; it cancels a running job but does not stop the window from
		/// closing.
		/// </summary>
		private void View_Closing(object sender, CancelEventArgs e)
		{
			BreakMethod();
		}

		private bool CanBack()
		{
			return CurrentStep > 0 && !IsBusy;
		}

		/// <summary>
		/// From the results page at step 3, Back returns two steps to the selection page at step 1,
		/// skipping the scan progress page, and discards the scanned books. From the selection page
		/// it reaches step 0 and removes the inserted page, so the next ImportX command can insert
		/// a fresh one at index 1.
		/// </summary>
		private void BackMethod()
		{
			if (ActiveView is IImportResultView)
			{
				CurrentStep -= 2;
				ImportBooks.Clear();
			}
			else
				CurrentStep--;

			if (CurrentStep == 0)
				WizardStack.RemoveAt(1);

			ActiveView = WizardStack[CurrentStep];
			UpdateButtons();

			NextButtonText = ActiveView is ISelectFileView || ActiveView is IImportCsvView ? Strings.Import : Strings.Next;
		}

		/// <summary>
		/// Clearing DataBasePath when leaving the start page keeps a path from an earlier source
		/// from enabling Next. When the page just left is a selection page, the scan runs on the
		/// progress page and the recursive call moves on to the results page: step 1 to 2, scan,
		/// then 2 to 3.
		/// </summary>
		private async void NextMethod()
		{
			if (ActiveView is IImportStartView)
				DataBasePath = string.Empty;

			CurrentStep++;
			ActiveView = WizardStack[CurrentStep];
			if (WizardStack[CurrentStep - 1] is ISelectFileView || WizardStack[CurrentStep - 1] is IImportCsvView)
			{
				await ImportAsync();
				NextMethod();
			}

			if (ActiveView is ISelectFileView || ActiveView is IImportCsvView)
				NextButtonText = Strings.Import;

			UpdateButtons();
		}

		/// <summary>
		/// Kept in user settings rather than in this view model; changing it reparses the preview.
		/// </summary>
		public bool IsSkipFirstRow
		{
			get => settingService.IsSkipFirstRow;
			set
			{
				settingService.IsSkipFirstRow = value;
				RaisePropertyChanged(nameof(IsSkipFirstRow));
				LoadPreviewCsv();
			}
		}

		/// <summary>
		/// Assumes the wizard is on the start page at step 0: the inserted selection page becomes
		/// index 1 and NextMethod moves to it. The Google, Galrilor and CSV commands below do the
		/// same, and the CSV command inserts the column-mapping page instead.
		/// </summary>
		private void ImportCalibreMethod()
		{
			WizardStack.Insert(1, ApplicationController.Container.GetExportedValue<ISelectFileView>());
			ImportEnum = ImportEnum.Calibre;
			ImportProvider = null;
			ImportBooks.Clear();
			NextMethod();
		}

		private void ImportGoogleMethod()
		{
			WizardStack.Insert(1, ApplicationController.Container.GetExportedValue<ISelectFileView>());
			ImportEnum = ImportEnum.Google;
			ImportProvider = null;
			ImportBooks.Clear();
			NextMethod();
		}

		private void ImportGalrilorMethod()
		{
			WizardStack.Insert(1, ApplicationController.Container.GetExportedValue<ISelectFileView>());
			ImportEnum = ImportEnum.Galrilor;
			ImportProvider = null;
			ImportBooks.Clear();
			NextMethod();
		}

		private void ImportCsvMethod()
		{
			WizardStack.Insert(1, ApplicationController.Container.GetExportedValue<IImportCsvView>());
			ImportEnum = ImportEnum.Text;
			ImportProvider = null;
			ImportBooks.Clear();
			NextMethod();
		}

		/// <summary>
		/// An empty or whitespace path returns early, leaving DataBasePath empty while the previous
		/// provider and the buttons stay as they were. BookCat sets only the path and creates no
		/// provider, and kinds not listed throw.
		/// </summary>
		private void BrowseMethod()
		{
			switch (ImportEnum)
			{
				case ImportEnum.Calibre:
					DataBasePath = questionService.SelectCalibreDataBase();
					if (string.IsNullOrWhiteSpace(DataBasePath))
						return;
					ImportProvider = new ImportCalibreProvider(DataBasePath);
					break;
				case ImportEnum.Google:
					DataBasePath = questionService.OpenXMLFile();
					if (string.IsNullOrWhiteSpace(DataBasePath))
						return;
					ImportProvider = new ImportGoogleProvider(DataBasePath, ViewCore);
					break;

				case ImportEnum.BookCat:
					DataBasePath = questionService.SelectBookCatDataBase();
					if (string.IsNullOrWhiteSpace(DataBasePath))
						return;
					break;

				case ImportEnum.Galrilor:
					DataBasePath = questionService.OpenSDFFile(Strings.SelectGALRILORDataBase);
					if (string.IsNullOrWhiteSpace(DataBasePath))
						return;
					ImportProvider = new ImportGalrilorProvider(DataBasePath);
					break;
				case ImportEnum.Text:
					DataBasePath = questionService.OpenTXTCSVFile();
					if (string.IsNullOrWhiteSpace(DataBasePath))
						return;
					ImportCsvProvider prov = new ImportCsvProvider(DataBasePath);
					// Detaching before attaching keeps a single handler when the user browses more
					// than once.
					SelectedCsvTemplate.CollectionChanged -= SelectedCsvTemplate_CollectionChanged;
					SelectedCsvTemplate.CollectionChanged += SelectedCsvTemplate_CollectionChanged;
					ImportProvider = prov;
					LoadPreviewCsv();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			UpdateButtons();
		}

		/// <summary>
		/// Add, Remove and Move reload the preview, while Replace and Reset leave it as it is.
		/// </summary>
		private void SelectedCsvTemplate_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					LoadPreviewCsv();
					break;
				case NotifyCollectionChangedAction.Remove:
					LoadPreviewCsv();
					break;
				case NotifyCollectionChangedAction.Move:
					LoadPreviewCsv();
					break;
				default:
					throw new ArgumentOutOfRangeException();
				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Reset:
					break;
			}
		}

		private bool CanBreak()
		{
			return IsBusy;
		}

		/// <summary>
		/// With no job started yet, cts is null and nothing happens; CanBreak enables this command
		/// only while IsBusy is set.
		/// </summary>
		private void BreakMethod()
		{
			cts?.Cancel(false);
		}

		#endregion
	}
}
