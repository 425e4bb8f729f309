/*
 * Modal window of the bulk web update, exported as a new instance per request and opened over an
 * optional owner.
 */
using System.ComponentModel.Composition;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Views.WebUpdate;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IWebUpdateRootWindow)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class WebUpdateRootWindow : Window, IWebUpdateRootWindow
    {
        public WebUpdateRootWindow()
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
