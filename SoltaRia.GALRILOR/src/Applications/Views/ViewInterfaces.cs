/*
 * Declares the view contracts that view models use in place of concrete windows and controls.
 * Every interface here extends IView from System.Waf.Applications except ISemanticZoom. Most
 * dialog views repeat the same trio of FocusFirstControl, ShowDialog taking an owner, and Close,
 * while list-like views expose a Loaded event and presenter views share selection and sorting
 * through IViewPresenter. Members such as Close, Closing, Loaded, IsActive, Topmost, IsVisible and
 * DialogResult use the same names and types as WPF Window and FrameworkElement members, so a WPF
 * window or control can satisfy them with its inherited members.
 */
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Domain;
using System.Collections.Generic;
using System.ComponentModel;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SoltaRia.GALRILOR.Applications.Views
{
    /// <summary>
    /// Holds only ShowDialog and Close; dialog interfaces below that declare the same members
    /// without extending IWindow cannot be passed where an IWindow is expected.
    /// </summary>
    public interface IWindow : IView
    {
        /// <summary>
        /// The owner is typed as object; WPF Window.ShowDialog takes no parameters and returns
        /// bool?, so an implementing window must declare this method itself.
        /// </summary>
        void ShowDialog(object owner);

        void Close();
    }

    public interface IAboutView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IAddExtensionView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IAddISBNView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IAuthorTypeView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IBookCoverSelectorView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    /// <summary>
    /// Only Loaded is exposed, so code holding this interface can subscribe to loading but cannot
    /// show, close or focus the list.
    /// </summary>
    public interface IBookListView : IView
    {
        event RoutedEventHandler Loaded;
    }

    public interface IBookView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();

        /// <summary>
        /// Closing uses CancelEventHandler, so a subscriber can set Cancel on the CancelEventArgs
        /// to keep the book view from closing.
        /// </summary>
        event CancelEventHandler Closing;
    }

    /// <summary>
    /// IsActive can only be read while Topmost can also be set; listing IView again adds no
    /// members, since IWindow already extends it.
    /// </summary>
    public interface IBooksFormatConverterView : IWindow, IView
    {
        void ShowTopMost();

        bool IsActive { get; }

        bool Topmost { get; set; }
    }

    public interface ICatalogsView : IView
    {
        event RoutedEventHandler Loaded;
    }

    public interface ICheckISBNView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface ICoverViewerView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();

        /// <summary>
        /// Unlike the other dialog views, this one can be given a width and height, in that
        /// parameter order, from outside.
        /// </summary>
        void SetSize(double width, double height);
    }

    /// <summary>
    /// Shared by IDataGridPresenter and IWallPresenter, so code typed as IViewPresenter can select,
    /// sort and list visible books on either presenter.
    /// </summary>
    public interface IViewPresenter : IView
    {
        void SelectAll();

        void UpdateSort();

        void SelectItem();

        /// <summary>
        /// Returns Book objects, whereas IPaneView.GetVisibleItems returns ListViewItem objects, so
        /// the two same-named methods are not interchangeable.
        /// </summary>
        List<Book> GetVisibleItems();
    }

    public interface IDataGridPresenter : IViewPresenter, IView
    {
        void OpenColumnsView();
    }

    /// <summary>
    /// Has no FocusFirstControl; IDownloadImageView and IProgressView share this reduced shape of
    /// just ShowDialog and Close.
    /// </summary>
    public interface IDescriptionView : IView
    {
        void ShowDialog(object owner);

        void Close();
    }

    public interface IDockManagerView : IView
    {
        void SaveLayout();

        void SetTitle3DBook(string title);

        void LoadLayout();

        void ApplayTheme();
    }

    public interface IDownloadImageView : IView
    {
        void ShowDialog(object owner);

        void Close();
    }

    public interface IDriveListView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();

        void Refresh();
    }

    public interface IDriveView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IEditBooksParametersView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IEpubPropertiesView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IExportWindow : IWindow, IView
    {
        event CancelEventHandler Closing;
    }

    public interface IFileFinderView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IFileManagerView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IFileTOCView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IGImageSearchView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    /// <summary>
    /// Besides the dialog trio it adds Refresh and a Loaded event, and IGenreTreeView extends it
    /// with Genre-specific selection and search.
    /// </summary>
    public interface IItemsView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();

        void Refresh();

        event RoutedEventHandler Loaded;
    }

    public interface IGenreTreeView : IItemsView, IView
    {
        void SelectItem(Genre genre);

        void Search(Genre genre);
    }

    public interface IGenreTypeView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IIdentifierView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IImportCsvView : IView
    {
        /// <summary>
        /// Takes ICollection&lt;CsvColumn&gt;; the Collection&lt;CsvColumn&gt; template that
        /// IImport.ImportBooksAsync accepts implements that interface, so the same template object
        /// can be passed here.
        /// </summary>
        void CreateColumns(ICollection<CsvColumn> collection);
    }

    public interface IImportGoogleLibraryView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();

        void SelectAll();
    }

    public interface IImportRootWindow : IWindow, IView
    {
        event CancelEventHandler Closing;
    }

    public interface IImportTextFileView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IImportView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();

        void SelectAll();
    }

    public interface IMergeBookFiles : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IMergeWebBookView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IMobiPropertiesView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IOPDSClientView : IWindow, IView
    {
        event RoutedEventHandler Loaded;
    }

    public interface IOptionsView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IPDFPropertiesView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    /// <summary>
    /// Combines refresh, clearing and setting selection, and listing the visible ListViewItem
    /// containers, with the same Loaded event type as the list views.
    /// </summary>
    public interface IPaneView : IView
    {
        void Refresh();

        void ClearSelection();

        event RoutedEventHandler Loaded;

        void SelectItem();

        List<ListViewItem> GetVisibleItems();
    }

    public interface IPersonView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IProgressView : IView
    {
        void ShowDialog(object owner);

        void Close();
    }

    public interface IRenameFileView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IResizeThumbView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IRichTextEditor : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();

        string Text { get; set; }

        /// <summary>
        /// DialogResult is bool?, so it can be null as well as true or false; Text carries the
        /// editor's content.
        /// </summary>
        bool? DialogResult { get; set; }
    }

    public interface IScanRootWindow : IWindow, IView
    {
        void SelectAll();

        event CancelEventHandler Closing;
    }

    public interface ISelectBookFileView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    /// <summary>
    /// Extends nothing; SelectLetter receives a CollectionViewGroup, the group object a grouped WPF
    /// collection view produces.
    /// </summary>
    public interface ISemanticZoom
    {
        void SelectLetter(CollectionViewGroup group);
    }

    public interface ISequenceTypeView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IShellView : IView
    {
        event CancelEventHandler Closing;

        event RoutedEventHandler Loaded;

        /// <summary>
        /// Show takes no owner, unlike the dialog interfaces, and the shell raises both Closing and
        /// Loaded.
        /// </summary>
        void Show();

        void Close();

        void FocusFirstControl();
    }

    public interface IStartRootView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();

        event RoutedEventHandler Loaded;

        void SetMessage(string message, bool isAnimated);
    }

    public interface IStatisticsView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface ISubjectView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface ITextEditorView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }

    public interface IWallPresenter : IViewPresenter, IView
    {
        void FocusFirstControl();

        /// <summary>
        /// SelectBook takes an object rather than a Book, while SelectItem from IViewPresenter
        /// takes nothing; a wall presenter offers both.
        /// </summary>
        void SelectBook(object selectitem);

        void CreateView();

        void Refresh();

        void UpdateRows();
    }

    public interface IWebSearchView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();

        void SelectFirstItem();
    }

    /// <summary>
    /// The only interface with Hide and IsVisible, and the only one besides IShellView with a
    /// parameterless Show and no ShowDialog.
    /// </summary>
    public interface IWebServerStandaloneView : IView
    {
        void Close();

        void Show();

        void Hide();

        bool IsVisible { get; }

        event RoutedEventHandler Loaded;

        event CancelEventHandler Closing;
    }
}
