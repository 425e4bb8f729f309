/*
 * Result page of the web search. It can also act as its own dialog: ShowDialog wraps the control
 * in a new Window, and Close shuts whichever window hosts it. Selection changes send the results
 * list's whole selection to the WebSearchRootViewModel.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using SoltaRia.GALRILOR.Applications.ViewModels.WebSearch;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    /// <summary>
    /// The result page of the web search: the search text, the sites and what they found.
    /// </summary>
    [Export(typeof(IWebSearchView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class WebSearchView : UserControl, IWebSearchView
    {
        public WebSearchView()
        {
            InitializeComponent();
        }

        public void FocusFirstControl()
        {
            searchText.Focus();
        }

        public void SelectFirstItem()
        {
            results.SelectedIndex = 0;
        }

        public void ShowDialog(object owner)
        {
            // The control becomes the new window's content, so it must not already have a parent
            // when this is called.
            new Window { Content = this, Owner = owner as Window }.ShowDialog();
        }

        public void Close()
        {
            // GetWindow finds the hosting window, whether it was made here or elsewhere. If there
            // is none, nothing happens.
            Window.GetWindow(this)?.Close();
        }

        /// <summary>
        /// Nothing is sent while the DataContext is not a WebSearchRootViewModel.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as WebSearchRootViewModel)?.SelectionChangedCommand.Execute(results.SelectedItems);
        }
    }
}
