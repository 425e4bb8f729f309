/*
 * Code-behind for the four pages of the import wizard, each exported through MEF under its view
 * interface as a new instance per request. The start and file-selection pages only load their
 * XAML. The CSV page rebuilds its preview grid's columns from the CsvColumn collection it is
 * handed. The CSV and result pages pass a control's whole current selection to the ICommand held
 * in that control's Tag, so the view model receives the selection without binding to it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IImportStartView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ImportStartView : UserControl, IImportStartView
    {
        public ImportStartView()
        {
            InitializeComponent();
        }
    }

    [Export(typeof(ISelectFileView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SelectFileView : UserControl, ISelectFileView
    {
        public SelectFileView()
        {
            InitializeComponent();
        }
    }

    [Export(typeof(IImportCsvView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ImportCsvView : UserControl, IImportCsvView
    {
        public ImportCsvView()
        {
            InitializeComponent();
        }

        public void CreateColumns(ICollection<CsvColumn> collection)
        {
            // The grid is cleared first, so a second call replaces the columns instead of
            // appending to them.
            preview.Columns.Clear();
            foreach (var column in collection)
            {
                // Each column shows the row property named by BindingPath under its Header. For
                // example, a path "Title" shows each row's Title. The column count therefore comes
                // from the collection.
                preview.Columns.Add(new DataGridTextColumn { Header = column.Header, Binding = new Binding(column.BindingPath) });
            }
        }

        /// <summary>
        /// Hands the list's selection to the command bound to its Tag.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If Tag holds no ICommand, nothing is sent. SelectedItems is the whole selection, not
            // just the items in e.
            var list = (ListBox)sender;
            (list.Tag as ICommand)?.Execute(list.SelectedItems);
        }
    }

    [Export(typeof(IImportResultView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ImportResultView : UserControl, IImportResultView
    {
        public ImportResultView()
        {
            InitializeComponent();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The grid's whole selection is sent to its Tag command, as on the CSV page.
            var grid = (DataGrid)sender;
            (grid.Tag as ICommand)?.Execute(grid.SelectedItems);
        }
    }
}
