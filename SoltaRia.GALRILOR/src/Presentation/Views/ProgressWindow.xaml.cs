using System.ComponentModel.Composition;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IProgressView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ProgressWindow : Window, IProgressView
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }

        public void ShowDialog(object owner)
        {
            // A window not shown yet (a dialog still loading its items) can't own another.
            var window = owner as Window;
            if (window != null && window.IsVisible) Owner = window;
            ShowDialog();
        }
    }
}
