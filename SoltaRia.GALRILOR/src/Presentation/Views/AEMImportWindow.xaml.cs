/*
 * Import dialog window that lists books. It focuses the path box, selects every listed book on
 * request, and keeps the list stored in the book list's Tag matched to that list's selection.
 */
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

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The Tag must hold an IList; SelectionSync applies the selection change in e to it.
            SelectionSync.Apply((IList)books.Tag, e);
        }
    }
}
