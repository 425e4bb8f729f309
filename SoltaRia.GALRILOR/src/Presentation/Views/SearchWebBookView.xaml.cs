using System.Collections;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using SoltaRia.GALRILOR.Applications.Views.WebSearchRootView;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    /// <summary>
    /// One found book, edited before it is added to the library or applied to a book.
    /// </summary>
    [Export(typeof(ISearchWebBookView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SearchWebBookView : UserControl, ISearchWebBookView
    {
        public SearchWebBookView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes the item off its list; the view model carries the removal over to the book.
        /// </summary>
        private void OnRemove(object sender, RoutedEventArgs e)
        {
            var button = (FrameworkElement)sender;
            ((IList)button.Tag).Remove(button.DataContext);
        }
    }
}
