using System.ComponentModel.Composition;
using System.Windows.Controls;
using SoltaRia.GALRILOR.Applications.Views.WebSearchRootView;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    /// <summary>
    /// The progress page of the web search and of the bulk web update.
    /// </summary>
    [Export(typeof(IWebSearchProgressView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class WebSearchProgressView : UserControl, IWebSearchProgressView
    {
        public WebSearchProgressView()
        {
            InitializeComponent();
        }
    }
}
