/*
 * Pages of the export window, one for each export kind, each created anew for every request. Only
 * the CSV page has code of its own.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IExportStartView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ExportStartView : UserControl, IExportStartView
    {
        public ExportStartView()
        {
            InitializeComponent();
        }
    }

    [Export(typeof(IExportXmlView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ExportXmlView : UserControl, IExportXmlView
    {
        public ExportXmlView()
        {
            InitializeComponent();
        }
    }

    [Export(typeof(IExportTextView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ExportTextView : UserControl, IExportTextView
    {
        public ExportTextView()
        {
            InitializeComponent();
        }
    }

    [Export(typeof(IExportCvsView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ExportCvsView : UserControl, IExportCvsView
    {
        public ExportCvsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the list's selection to the command bound to its Tag.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // On every change, the command bound to Tag gets the list's live SelectedItems; with
            // no command bound, nothing happens. The sender must be a ListBox or the cast throws.
            var list = (ListBox)sender;
            (list.Tag as ICommand)?.Execute(list.SelectedItems);
        }
    }
}
