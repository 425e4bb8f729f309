/*
 * Modal window of the web search, exported as a new instance per request and opened over an
 * optional owner.
 */
using System.ComponentModel.Composition;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Views.WebSearchRootView;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IWebSearchRootWindow)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class WebSearchRootWindow : Window, IWebSearchRootWindow
    {
        public WebSearchRootWindow()
        {
            InitializeComponent();
        }

        public void ShowDialog(object owner)
        {
            // An owner that is not a Window becomes null, so the dialog opens unowned.
            Owner = owner as Window;
            ShowDialog();
        }
    }
}
