using System.Collections;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IAEMImportView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class AEMImportWindow : Window, IAEMImportView
    {
        public AEMImportWindow()
        {
            InitializeComponent();
        }

        public void FocusFirstControl()
        {
            path.Focus();
        }

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        public void SelectAll()
        {
            books.SelectAll();
        }

        /// <summary>
        /// Keeps the collection bound to the grid's Tag equal to the grid's selection.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = (IList)books.Tag;
            foreach (var item in e.RemovedItems)
            {
                selected.Remove(item);
            }
            foreach (var item in e.AddedItems)
            {
                selected.Add(item);
            }
        }
    }
}
