using System.ComponentModel.Composition;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(ICoverViewerView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class CoverViewerWindow : Window, ICoverViewerView
    {
        public CoverViewerWindow()
        {
            InitializeComponent();
        }

        public void FocusFirstControl()
        {
            Focus();
        }

        /// <summary>
        /// The owner may be a page inside a window; the window holding it then owns the viewer.
        /// </summary>
        public void ShowDialog(object owner)
        {
            Owner = owner as Window ?? (owner is DependencyObject element ? GetWindow(element) : null);
            ShowDialog();
        }

        public void SetSize(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }
}
