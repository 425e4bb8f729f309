/*
 * Main window, exported without a creation policy. It focuses the book list and, on every change,
 * sends the list's whole selection to the ShellViewModel's SelectionChangedCommand.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using SoltaRia.GALRILOR.Applications.ViewModels;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IShellView))]
    public partial class ShellWindow : Window, IShellView
    {
        public ShellWindow()
        {
            InitializeComponent();
        }

        public void FocusFirstControl()
        {
            BookList.Focus();
        }

        /// <summary>
        /// Nothing is sent while the DataContext is not a ShellViewModel.
        /// </summary>
        private void BookListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as ShellViewModel)?.SelectionChangedCommand.Execute(BookList.SelectedItems);
        }
    }
}
