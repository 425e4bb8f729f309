/*
 * Window that shows the 3D view full screen, created anew for every request. Focus starts on the
 * close button, and an owner that is not a Window leaves it without one.
 */
using System.ComponentModel.Composition;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Views.BookPresenter;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    /// <summary>
    /// Shows the 3D view (the view model's Presenter) full screen.
    /// </summary>
    [Export(typeof(IFullScreen3DView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class FullScreen3DWindow : Window, IFullScreen3DView
    {
        public FullScreen3DWindow()
        {
            InitializeComponent();
        }

        public void FocusFirstControl()
        {
            CloseButton.Focus();
        }

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }
    }
}
