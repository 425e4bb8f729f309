using System.ComponentModel.Composition;
using System.Windows.Controls;
using SoltaRia.GALRILOR.Applications.ViewModels.WebUpdate;
using SoltaRia.GALRILOR.Applications.Views.WebUpdate;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    /// <summary>
    /// Start page of the bulk web update: the site, the search options and the books.
    /// </summary>
    [Export(typeof(IWebUpdateView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class WebUpdateView : UserControl, IWebUpdateView
    {
        public WebUpdateView()
        {
            InitializeComponent();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as WebUpdateRootViewModel)?.SelectionChangedCommand.Execute(books.SelectedItems);
        }
    }
}
