using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using SoltaRia.GALRILOR.Applications.ViewModels;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    /// <summary>
    /// The nodes of one library explorer pane as a tree, each with its book count.
    /// </summary>
    [Export(typeof(IPaneView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class PaneView : UserControl, IPaneView
    {
        public PaneView()
        {
            InitializeComponent();
        }

        public void Refresh()
        {
            tree.Items.Refresh();
        }

        public void ClearSelection()
        {
            if (tree.SelectedItem is PaneNode node) node.IsSelected = false;
        }

        public void SelectItem()
        {
            (tree.ItemContainerGenerator.ContainerFromItem(tree.SelectedItem) as TreeViewItem)?.BringIntoView();
        }

        /// <summary>
        /// The pane is a tree, which has no ListViewItem rows.
        /// </summary>
        public List<ListViewItem> GetVisibleItems()
        {
            return new List<ListViewItem>();
        }

        /// <summary>
        /// The view model binds the view before its nodes can be built, so they are read again
        /// whenever the pane is shown.
        /// </summary>
        private void TreeLoaded(object sender, RoutedEventArgs e)
        {
            tree.GetBindingExpression(ItemsControl.ItemsSourceProperty)?.UpdateTarget();
        }

        private void TreeSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext is BasePaneViewModel viewModel) viewModel.SelectedNode = e.NewValue as PaneNode;
        }
    }
}
