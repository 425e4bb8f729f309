/*
 * Result page of the scan. Its grid can select every row, and each selection change sends the
 * grid's full selection to the view model.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using SoltaRia.GALRILOR.Applications.ViewModels.ScanView;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IScanResultView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ScanResultView : UserControl, IScanResultView
    {
        public ScanResultView()
        {
            InitializeComponent();
        }

        public void SelectAll()
        {
            grid.SelectAll();
        }

        /// <summary>
        /// Nothing is sent while the DataContext is not a ScanRootViewModel.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as ScanRootViewModel)?.SelectionChangedCommand.Execute(grid.SelectedItems);
        }
    }
}
