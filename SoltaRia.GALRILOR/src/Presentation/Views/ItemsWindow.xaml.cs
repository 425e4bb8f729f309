/*
 * Modal item list that the view model can focus and refresh, with the list's selection mirrored
 * into the collection held in its Tag.
 */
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
            // Re-reads every item, so changes that raise no notification are shown.
            items.Items.Refresh();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tag must hold an IList. Deselected items are removed from it and newly selected ones
            // are added.
            SelectionSync.Apply((IList)items.Tag, e);
        }
    }
}
