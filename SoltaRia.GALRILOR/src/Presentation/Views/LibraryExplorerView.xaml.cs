using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SoltaRia.GALRILOR.Applications.ViewModels;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    /// <summary>
    /// The pane buttons (the selected one kept as SelectedPaneIndex) above the pane shown.
    /// </summary>
    [Export(typeof(ILibraryExplorerView))]
    public partial class LibraryExplorerView : UserControl, ILibraryExplorerView
    {
        public LibraryExplorerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model binds the view before its settings are set, so the saved index is read
        /// again once the view is shown.
        /// </summary>
        private void PanesLoaded(object sender, RoutedEventArgs e)
        {
            panes.GetBindingExpression(Selector.SelectedIndexProperty)?.UpdateTarget();
        }

        /// <summary>
        /// Selecting a pane button, or the saved index once the view model is bound, shows that pane.
        /// </summary>
        private void PanesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (panes.SelectedItem is ListBoxItem item && DataContext is LibraryExplorerViewModel viewModel)
            {
                viewModel.SetPane?.Execute(item.Tag);
            }
        }
    }
}
