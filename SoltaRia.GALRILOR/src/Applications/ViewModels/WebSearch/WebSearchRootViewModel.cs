/*
 * Runs a modal web-search dialog. The user checks and orders site plugins, searches them on a
 * background task and browses the results. A chosen result can be opened for detail, then either
 * saved as a new book or, in transfer mode, copied into the Book property. ActiveView switches
 * between the result list (WizardStack[0]), a progress view shown while IsBusy, and a book page
 * backed by an EditWebBookViewModel, and CurrentStep records how deep the user is for Back.
 * Searching, filling details and converting run through Task.Factory.StartNew, and the awaiting
 * command methods put back the view and clear IsBusy afterwards. ShowDialog reports whether OK or
 * an update closed the window, and it stores the plugin order and check marks in the user
 * settings.
 */
namespace SoltaRia.GALRILOR.Applications.ViewModels.WebSearch
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Waf.Applications;
  using System.Windows.Data;
  using System.Windows.Input;
  using System.Windows.Resources;
  using SoltaRia.GALRILOR.Applications.Controllers;
  using SoltaRia.GALRILOR.Applications.Services;
  using SoltaRia.GALRILOR.Applications.Views;
  using SoltaRia.GALRILOR.Applications.Views.WebSearchRootView;
  using SoltaRia.GALRILOR.Domain;
  using SoltaRia.GALRILOR.Domain.Extension;
  using SoltaRia.GALRILOR.Resources;
  using SoltaRia.Common;
  using SoltaRia.Common.Interfaces;
  using DelegateCommand = SoltaRia.Common.DelegateCommand;
  using System.ComponentModel.Composition;

  /// <summary>
  /// Non-shared export: each time the container resolves this type it builds a fresh instance, so
  /// dialogResult, the results and the plugin order start anew for every dialog.
  /// </summary>
  [Export(typeof(WebSearchRootViewModel))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class WebSearchRootViewModel : ViewModel<IWebSearchRootWindow>
  {
    /// <summary>
    /// Holds the saved plugin order (Plugins) and the checked names (CheckedPlugins). The
    /// constructor reads the order and SaveCheckedPlugins rewrites both lists.
    /// </summary>
    private IUserSettingsService SettingsService;

    private SitePluginViewModel selectedPlugin; 

    /// <summary>
    /// Filtered view over SitePlugins that shows only checked plugins.
    /// SitePluginViewModel_PropertyChanged refreshes it whenever a check mark changes.
    /// </summary>
    public CollectionViewSource CheckedPluginsViewSource { get; set; } = new CollectionViewSource();

    /// <summary>
    /// Pages indexed by CurrentStep; BackMethod shows WizardStack[CurrentStep]. The constructor
    /// puts the result list at index 0, and nothing in this class adds more pages.
    /// </summary>
    public List<IView> WizardStack { get; set; } = new List<IView>();

    /// <summary>
    /// View over WebBooks; SearchMethod groups it by plugin when more than one plugin is checked.
    /// </summary>
    public CollectionViewSource WebBooksViewSource { get; set; } = new CollectionViewSource();

    private IView activeView;

    private string searchText;

    private ContinuousCollection<WebBookViewModel> webBooks;

    private ContinuousCollection<WebBookViewModel> selectedWebBooks;

    [ImportingConstructor]
    public WebSearchRootViewModel(IWebSearchRootWindow view, IEntityService entityService, IUserSettingsService settingsService, PluginController pluginController) : base(view)
    {
      // Fills this instance's imports from the application container, on top of what the
      // constructor parameters supply.
      AttributedModelServices.SatisfyImportsOnce(ApplicationController.Container, this);

      EntityService = entityService;

      SettingsService = settingsService;
      OkCommand = new DelegateCommand(OKHandler, CanOK);

      Search = new DelegateCommand(SearchMethod);

      Back = new DelegateCommand(BackMethod, CanBack);

      PluginUp = new DelegateCommand(PluginUpMethod, CanPluginUp);

      PluginDown = new DelegateCommand(PluginDownMethod, CanPluginDown);

      CheckAllPlugins = new DelegateCommand(CheckAllPluginsMethod, CanCheckAllPlugins);

      UnCheckAllPlugins = new DelegateCommand(UnCheckAllPluginsMethod, CanUnCheckAllPlugins);

      SelectionChangedCommand = new DelegateCommand<System.Collections.IList>(SelectionChanged);

      ViewBook = new DelegateCommand<WebBookViewModel>(ViewWebBookMethod, CanViewWebBook);

      SaveBook = new DelegateCommand<WebBookViewModel>(SaveBookMethod, CanBookSave);

      Save = new DelegateCommand(SaveMethod, CanSave);

      UpdateBook = new DelegateCommand<WebBookViewModel>(UpdateBookMethod, CanBookUpdate);

      Update = new DelegateCommand(UpdateMethod, CanUpdate);

      SearchAuthor = new DelegateCommand<BaseAuthor>(SearchAuthorMethod, CanSearchAuthor);

      ShowOptions = new DelegateCommand(ShowOptionshMethod);

      OpenSiteOptions = new DelegateCommand(() =>
      {
        IsOpenSiteOptions = true;
      });

      // The WebBooks getter creates the collection on first access. Every later search clears and
      // refills this same instance, so the binding set here never has to be replaced.
      WebBooksViewSource.Source = WebBooks;

      Help = new DelegateCommand(HelpMethod);

      PluginController = pluginController;

      SitePlugins = new ObservableCollection<SitePluginViewModel>();

      // Wraps each plugin from the controller once; plugins the controller gains later are not
      // added here. The handler keeps the checked-plugin view in step with check marks.
      foreach (var plugin in Plugins)
      {
        var sitePluginViewModel = new SitePluginViewModel(plugin);
        sitePluginViewModel.PropertyChanged += SitePluginViewModel_PropertyChanged;
        SitePlugins.Add(sitePluginViewModel);
      }

      //sorting by user settings 
      foreach (var sitePlugin in SitePlugins.ToList())
      {
        // Moves each plugin to the index its name holds in the saved order; a name not found (-1)
        // or an index past the end leaves it where it is. The loop walks a ToList copy because
        // Move changes the collection. Example: plugins [A,B,C], saved [C,A,B]: A moves 0→1 giving
        // [B,A,C], B moves 0→2 giving [A,C,B], C moves 1→0 giving [C,A,B].
        var currentIndex = SitePlugins.IndexOf(sitePlugin);
        var indexInList = settingsService.Plugins.IndexOf(sitePlugin.SitePlugin.Name);

        if (indexInList > -1 && indexInList < SitePlugins.Count)
        {
          SitePlugins.Move(currentIndex, indexInList);
        }
      }

      CheckedPluginsViewSource.Source = SitePlugins;
      CheckedPluginsViewSource.Filter += CheckedPluginsViewSource_Filter;

      // The result list is page 0 and the first page shown. Opening a book raises CurrentStep to 1
      // without pushing a page, so Back always lands here.
      WizardStack.Add(ApplicationController.Container.GetExportedValue<IWebSearchView>()); // 0
      ActiveView = WizardStack[0];
    }

    private void SitePluginViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only a check change can alter what the filter accepts, so other property changes skip the
      // refresh.
      if(e.PropertyName == "IsChecked")
      {
        CheckedPluginsViewSource.View.Refresh();
      }
    }

    private void CheckedPluginsViewSource_Filter(object sender, FilterEventArgs e)
    {
      // Items that are not SitePluginViewModel keep the default Accepted value.
      if(e.Item is SitePluginViewModel sitePlugin)
      {
        e.Accepted = sitePlugin.IsChecked;
      }
    }

    private bool isOpenSiteOptions;
 

    public bool IsOpenSiteOptions
    {
      get
      {
        return isOpenSiteOptions;
      }
      set
      {
        isOpenSiteOptions = value;
        RaisePropertyChanged("IsOpenSiteOptions");
      }
    }

    public ICommand OpenSiteOptions { get; set; }

    public ICommand UnCheckAllPlugins { get; set; }

    public ICommand CheckAllPlugins { get; set; }

    public DelegateCommand PluginDown { get; set; }

    public DelegateCommand PluginUp { get; set; }

    public ICommand Update { get; set; }

    public ICommand UpdateBook { get; set; }

    public DelegateCommand<BaseAuthor> SearchAuthor { get; set; }

    public ICommand ShowOptions { get; set; }

    /// <summary>
    /// Both PluginUp and PluginDown depend on a selection, so the setter asks both to re-evaluate
    /// CanExecute.
    /// </summary>
    public SitePluginViewModel SelectedPlugin
    {
      get
      {
        return selectedPlugin;
      }
      set
      {
        selectedPlugin = value;
        RaisePropertyChanged("SelectedPlugin");

        PluginDown.RaiseCanExecuteChanged();
        PluginUp.RaiseCanExecuteChanged();
      }
    }

    private void PluginUpMethod()
    {
      // Moves the selection one place earlier, e.g. from index 2 to 1. At index 0 nextIndex is -1,
      // so nothing moves.
      var sitePluginPivotIndex = SitePlugins.IndexOf(SelectedPlugin);
      var nextIndex = sitePluginPivotIndex - 1;

      if (nextIndex > -1)
      {
        SitePlugins.Move(sitePluginPivotIndex, nextIndex);
      }
    }

    private bool CanPluginUp()
    {
      return SelectedPlugin != null;
    }

    private void PluginDownMethod()
    {
      // At the last index nextIndex equals Count, so nothing moves.
      var sitePluginPivotIndex = SitePlugins.IndexOf(SelectedPlugin);
      var nextIndex = sitePluginPivotIndex + 1;

      if(nextIndex < SitePlugins.Count)
      {
        SitePlugins.Move(sitePluginPivotIndex, nextIndex);
      }
    }

    private bool CanPluginDown()
    {
      return SelectedPlugin != null;
    }

    /// <summary>
    /// Each IsChecked change raises PropertyChanged, which refreshes the filtered view once per
    /// plugin.
    /// </summary>
    private void CheckAllPluginsMethod()
    {
      foreach (var sitePlugin in SitePlugins)
      {
        sitePlugin.IsChecked = true;
      }
    }

    private bool CanCheckAllPlugins()
    {
      return SitePlugins.Any();
    }

    private void UnCheckAllPluginsMethod()
    {
      foreach (var sitePlugin in SitePlugins)
      {
        sitePlugin.IsChecked = false;
      }
    }

    private bool CanUnCheckAllPlugins()
    {
      return SitePlugins.Any();
    }

    private void ShowOptionshMethod()
    {
      ApplicationController.Container.GetExportedValue<ShellViewModel>().ShowOptionsWindow(4);
    }

    public ICommand Save { get; set; }

    public ICommand SaveBook { get; set; }

    public ICommand Back { get; set; }

    public ICommand Help { get; set; }

    private void HelpMethod()
    {
      ApplicationController.Container.GetExportedValue<IHelpService>().OpenHelp(ViewCore);
    }

    public PluginController PluginController { get; set; }

    /// <summary>
    /// Live collection owned by the controller. SitePlugins is only a copy taken when the
    /// constructor runs.
    /// </summary>
    public ObservableCollection<ISitePlugin> Plugins
    {
      get
      {
        return PluginController.SitePlugins;
      }
    }

    public ObservableCollection<SitePluginViewModel> SitePlugins { get; set; }

    public IView ActiveView
    {
      get
      {
        return activeView;
      }
      set
      {
        activeView = value;
        RaisePropertyChanged("ActiveView"); ;
      }
    }

    /// <summary>
    /// Back is offered only past page 0 and never while background work is running.
    /// </summary>
    private bool CanBack()
    {
      return CurrentStep > 0 && !IsBusy;
    }

    public bool IsBusy
    {
      get
      {
        return isBusy;
      }
      set
      {
        isBusy = value;
        RaisePropertyChanged("IsBusy");
      }
    }

    private void BackMethod()
    {
      // Commits pending edits on the book page before leaving it.
      if (ActiveView.DataContext is EditWebBookViewModel viewModel)
      {
        viewModel.EndEdit();
      }

      CurrentStep--;

      ActiveView = WizardStack[CurrentStep];
    }

    public int CurrentStep { get; set; }

    public ICommand SelectionChangedCommand { get; set; }

    private void SelectionChanged(System.Collections.IList list)
    {
      // A null or empty selection is ignored, so deselecting everything in the view keeps the
      // previous SelectedWebBooks.
      var webBooks = list?.Cast<WebBookViewModel>().ToList();

      if (webBooks == null || webBooks.Count == 0)
      {
        return;
      }

      // Skips an unchanged selection to avoid needless collection notifications. Example: held
      // {X,Y}, incoming [Y,X]: both counts are 2 and the intersection has 2, so nothing is cleared
      // or added.
      if (webBooks.Count == SelectedWebBooks.Count && webBooks.Intersect(SelectedWebBooks).Count() == webBooks.Count)
      {
        return;
      }

      SelectedWebBooks.Clear();
      SelectedWebBooks.AddRange(webBooks);
    }

    public string SearchText
    {
      get
      {
        return searchText;
      }
      set
      {
        searchText = value;
        RaisePropertyChanged("SearchText");
      }
    }

    private void Grouping()
    {
      WebBooksViewSource.GroupDescriptions.Clear();
      // Groups results by each WebBookViewModel's Plugin property.
      WebBooksViewSource.GroupDescriptions.Add(new PropertyGroupDescription("Plugin"));
    }

    private void ClearGrouping()
    {
      WebBooksViewSource.GroupDescriptions.Clear();
    }

    public ContinuousCollection<WebBookViewModel> WebBooks
    {
      get
      {
        return webBooks ?? (webBooks = new ContinuousCollection<WebBookViewModel>());
      }
    }

    public ContinuousCollection<WebBookViewModel> SelectedWebBooks
    {
      get
      {
        return selectedWebBooks ?? (selectedWebBooks = new ContinuousCollection<WebBookViewModel>());
      }
      set
      {
        selectedWebBooks = value;
        RaisePropertyChanged("SelectedWebBooks");
      }
    }

    /// <summary>
    /// Re-evaluated on every enumeration and ordered as SitePlugins, which is also the order
    /// SearchAsync searches in.
    /// </summary>
    public IEnumerable<SitePluginViewModel> CheckedPlugins
    {
      get
      {
        return SitePlugins.Where(p => p.IsChecked);
      }
    }

    public DelegateCommand Search { get; set; }

    /// <summary>
    /// Clears the progress texts, marks the dialog busy and shows the progress view. Each caller
    /// must put back ActiveView and IsBusy itself when done.
    /// </summary>
    private void SetBusy()
    {
      Text = string.Empty;

      SubText = string.Empty;

      IsIndeterminate = true;

      IsBusy = true;

      var progress = ApplicationController.Container.GetExportedValue<IWebSearchProgressView>();

      ActiveView = progress;
    }

    private bool isIndeterminate;

    public bool IsIndeterminate
    {
      get
      {
        return isIndeterminate;
      }
      set
      {
        isIndeterminate = value;
        RaisePropertyChanged("IsIndeterminate");
      }
    }

    private string text;

    public string Text
    {
      get
      {
        return text;
      }
      set
      {
        text = value;
        RaisePropertyChanged("Text");
      }
    }

    private string subText;

    public string SubText
    {
      get
      {
        return subText;
      }
      set
      {
        subText = value;
        RaisePropertyChanged("SubText");
      }
    }

    private async void SearchMethod()
    {
      SetBusy();

      WebBooks.Clear();

      // With a single plugin every result has the same Plugin, so grouping is dropped.
      if (CheckedPlugins.Count() > 1)
      {
        Grouping();
      }
      else
      {
        ClearGrouping();
      }

      // SearchAsync runs off the calling thread; the lines after the await run only once every
      // checked plugin has been searched.
      await Task.Factory.StartNew(SearchAsync);

      // Whatever page was open, a finished search always returns to the result list, step 0.
      ActiveView = WizardStack[0];
      CurrentStep = 0;

      IsBusy = false;
    }

    private void SearchAsync()
    {
      // Snapshot of the checked plugins, so check marks changed during the search do not alter the
      // loop.
      foreach (var sitePlugin in CheckedPlugins.ToList())
      {
        Text = string.Format(Strings.SearchingOnddd, sitePlugin.SiteName);

        try
        {
          // The plugin keeps its results in its own WebBooks. A failed search is only logged, and
          // the loop still reads whatever WebBooks holds.
          sitePlugin.SitePlugin.Search(SearchText);

        }
        catch (Exception ex)
        {
          Log.Logger.Error(ex);
        }

        foreach (var book in sitePlugin.SitePlugin.WebBooks)
        {
          try
          {
            // Each result carries the dialog's Book and the plugin that found it. FillWebBookAsync
            // later uses Plugin to load the result's details.
            var webBookViewModel = new WebBookViewModel(book);
            webBookViewModel.BookTransfer = Book;
            webBookViewModel.Plugin = sitePlugin.SitePlugin;
            WebBooks.Add(webBookViewModel);
          }
          catch (Exception ex)
          {
            Log.Logger.Error(ex);
          }
        }
      }
    }

    private bool CanSearch()
    {
      return true;
    }

    public ICommand ViewBook { get; set; }

    private bool CanViewWebBook(WebBookViewModel arg)
    {
      return arg != null;
    }

    private async void ViewWebBookMethod(WebBookViewModel obj)
    {
      SetBusy();

      // IsFilled means the details were loaded before, so reopening a result skips the plugin
      // call.
      if (!obj.IsFilled)
      {
        try
        {
          await Task.Factory.StartNew(() => FillWebBookView(obj));
        }
        catch (Exception ex)
        {
          // A failed load (e.g. no network) is shown and the result list stays open for a retry.
          ApplicationController.ShowError(ex);
          ActiveView = WizardStack[0];
          IsBusy = false;
          return;
        }
      }

      SelectedWebBook = obj;

      var webBookView = ApplicationController.Container.GetExportedValue<ISearchWebBookView>();

      // EndEdit on this view model is called by Back, Save and Update before they leave the page.
      var viewModel = new EditWebBookViewModel(webBookView, obj);

      ActiveView = webBookView;
      ActiveView.DataContext = viewModel;
      // Step 1 makes Back available.
      CurrentStep++;

      IsBusy = false;
    }

    /// <summary>
    /// Callers run this on a background task, and the progress text becomes the book title.
    /// IsFilled is set only when FillWebBook returns normally, so a failed load is tried again next
    /// time.
    /// </summary>
    private void FillWebBookView(WebBookViewModel webBookViewModel)
    {
      Text = webBookViewModel.Title;
      FillWebBookAsync(webBookViewModel);

      webBookViewModel.IsFilled = true;
    }

    public WebBookViewModel SelectedWebBook { get; set; }

    private void FillWebBookAsync(WebBookViewModel obj)
    {
      obj.Plugin.FillWebBook(obj.WebBook);
    }

    /// <summary>
    /// Saves the result open on the book page (SelectedWebBook). Below the Basic version it only
    /// shows the purchase prompt and saves nothing.
    /// </summary>
    public async void SaveMethod()
    {
      if(ApplicationController.AVersion < AVersion.Basic) 
      {
        ApplicationController.Container.GetExportedValue<ShellViewModel>().ShowBuyNow(AVersion.Basic);
        return;
      }

      // Pushes the page's edits into the result before it is converted.
      if (ActiveView.DataContext is EditWebBookViewModel viewModel)
      {
       viewModel.EndEdit();
      }

      SetBusy();

      await Task.Factory.StartNew(() => ConvertAndSaveWebBookView(SelectedWebBook));

      IsBusy = false;
    }

    /// <summary>
    /// Saves a result straight from the list, loading its details first if needed, with the same
    /// version gate as SaveMethod.
    /// </summary>
    private async void SaveBookMethod(WebBookViewModel webBookViewModel)
    {
      if(ApplicationController.AVersion < AVersion.Basic) 
      {
        ApplicationController.Container.GetExportedValue<ShellViewModel>().ShowBuyNow(AVersion.Basic);
        return;
      }

      SetBusy();

      try
      {
        await Task.Factory.StartNew(() => ConvertAndSaveWebBookView(webBookViewModel));
      }
      catch (Exception ex)
      {
        // Loading the details can fail as in ViewWebBookMethod; the result stays in the list.
        ApplicationController.ShowError(ex);
        ActiveView = WizardStack[0];
      }

      IsBusy = false;
    }

    /// <summary>
    /// Order: fill details if needed, convert, check validity, drop the result from the list, add
    /// the book to the repository, persist with BookController.Save, then refresh the book's view.
    /// </summary>
    private void ConvertAndSaveWebBookView(WebBookViewModel webBookViewModel)
    {
      if(ApplicationController.AVersion < AVersion.Basic) 
      {
        ApplicationController.Container.GetExportedValue<ShellViewModel>().ShowBuyNow(AVersion.Basic);
      }

      Text = Strings.Savingddd;

      if (!webBookViewModel.IsFilled)
      {
        FillWebBookView(webBookViewModel);
      }

      var converter = new WebBookConverter();
      var book = converter.Convert(webBookViewModel.WebBook);
      
      // If conversion gives no book or an invalid one, nothing is saved and the result list,
      // still holding the result, is shown again.
      if (book == null || !book.IsValid)
      {
        CurrentStep = 0;
        ActiveView = WizardStack[0];
        return;
      }

      // Removing the saved result keeps it from being saved a second time.
      WebBooks.Remove(webBookViewModel);

      SelectedWebBook = null;

      EntityService.BooksRepository.Add(book);

      BookController.Save();

      book.RefreshBookView();

      // Back to the result list, step 0, whether the save came from a book page or straight from
      // the list.
      CurrentStep = 0;
      ActiveView = WizardStack[0];
    }

    /// <summary>
    /// Transfer-mode counterpart of SaveMethod: copies the open result into Book, then closes the
    /// dialog with a true result.
    /// </summary>
    public async void UpdateMethod()
    {
      if (ActiveView.DataContext is EditWebBookViewModel viewModel)
      {
        viewModel.EndEdit();
      }

      SetBusy();

      await Task.Factory.StartNew(() => ConvertAndUpdateBook(SelectedWebBook));

      dialogResult = true;
      ViewCore.Close();
    }

    /// <summary>
    /// Copies a result chosen in the list into Book and closes with a true result. If the copy
    /// throws, the dialog stays open.
    /// </summary>
    private async void UpdateBookMethod(WebBookViewModel webBookViewModel)
    {
      SetBusy();

      try
      {
        await Task.Factory.StartNew(() => ConvertAndUpdateBook(webBookViewModel));
      }
      catch (Exception ex)
      {
        // Loading the details can fail as in ViewWebBookMethod; the dialog stays open for a retry.
        ApplicationController.ShowError(ex);
        ActiveView = WizardStack[0];
        IsBusy = false;
        return;
      }

      dialogResult = true;
      ViewCore.Close();
    }

    /// <summary>
    /// Writes the converted data into the existing Book rather than creating a new book, and
    /// records which result was used in SelectedWebBook.
    /// </summary>
    private void ConvertAndUpdateBook(WebBookViewModel webBookViewModel)
    {
      if(ApplicationController.AVersion < AVersion.Basic) 
      {
        ApplicationController.Container.GetExportedValue<ShellViewModel>().ShowBuyNow(AVersion.Basic);
      }

      Text = Strings.Updatingddd;

      SelectedWebBook = webBookViewModel;

      if (!webBookViewModel.IsFilled)
      {
        FillWebBookView(webBookViewModel);
      }

      var converter = new WebBookConverter();
      converter.Convert(webBookViewModel.WebBook, Book);
    }

    /// <summary>
    /// Target of transfer-mode updates; each search result also receives it as BookTransfer.
    /// </summary>
    public Book Book { get; set; }

    /// <summary>
    /// CanSave and CanUpdate split on IsTransferMode, so the book page offers exactly one of Save
    /// or Update.
    /// </summary>
    private bool CanSave()
    {
      return ActiveView is ISearchWebBookView && !IsTransferMode;
    }

    private bool CanBookSave(WebBookViewModel webBookViewModel)
    {
      return webBookViewModel != null;
    }

    private bool CanUpdate()
    {
      return ActiveView is ISearchWebBookView && IsTransferMode;
    }

    public bool IsTransferMode { get; set; }

    private bool CanBookUpdate(WebBookViewModel webBookViewModel)
    {
      return webBookViewModel != null && IsTransferMode;
    }

    private bool CanSearchAuthor(BaseAuthor baseAuthor)
    {
      return baseAuthor != null;
    }

    /// <summary>
    /// Replaces the search text with the author's name and starts a new search.
    /// </summary>
    private async void SearchAuthorMethod(BaseAuthor baseAuthor)
    {
      SearchText = baseAuthor.Name;

      Search.Execute();
    }

    /// <summary>
    /// Search.Execute runs SearchMethod only up to its first await, so the window opens already
    /// showing the progress view while the search goes on. Once ViewCore.ShowDialog returns, the
    /// plugin order and check marks are stored before the result is returned.
    /// </summary>
    public bool ShowDialog(object owner, bool isAutoSearch)
    {
      if (isAutoSearch)
      {
        Search.Execute();
      }

      ViewCore.ShowDialog(owner);

      SaveCheckedPlugins();

      return dialogResult;
    }

    /// <summary>
    /// Rebuilds both settings lists from the current display order. Plugins gets every name, which
    /// the constructor's sort reads next time, and CheckedPlugins gets only the checked ones.
    /// </summary>
    private void SaveCheckedPlugins()
    {
      SettingsService.CheckedPlugins.Clear();
      SettingsService.Plugins.Clear();

      foreach (var plugin in SitePlugins)
      {
        SettingsService.Plugins.Add(plugin.SitePlugin.Name);
        if (plugin.IsChecked)
        {
          SettingsService.CheckedPlugins.Add(plugin.SitePlugin.Name);
        }
      }
    }

    /// <summary>
    /// Stays false unless OKHandler, UpdateMethod or UpdateBookMethod set it; ShowDialog returns
    /// it.
    /// </summary>
    private bool dialogResult;

    private void OKHandler()
    {
      dialogResult = true;
      ViewCore.Close();
    }

    private bool CanOK()
    {
      return true;
    }

    private bool isBusy;

    /// <summary>
    /// Closes the dialog with a false result.
    /// </summary>
    private void CloseMethod() 
    {
      dialogResult = false;
      ViewCore.Close();
    }
    /// <summary>
    /// Repository target for books saved from search results.
    /// </summary>
    public IEntityService EntityService { get; }

    public ICommand OkCommand { get; set; }
    public ICommand CloseCommand { get; set; }
  }
}
