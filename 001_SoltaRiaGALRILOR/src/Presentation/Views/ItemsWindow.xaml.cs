using System.Collections;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IItemsView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ItemsWindow : Window, IItemsView
    {
        public ItemsWindow()
        {
            InitializeComponent();
        }

        public void FocusFirstControl()
        {
            items.Focus();
        }

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        public void Refresh()
        {
            items.Items.Refresh();
        }

        /// <summary>
        /// Keeps the view model's picked items (bound to the list's Tag) in step with the list.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var picked = (IList)items.Tag;
            foreach (var item in e.RemovedItems)
            {
                picked.Remove(item);
            }
            foreach (var item in e.AddedItems)
            {
                picked.Add(item);
            }
        }
    }
}
