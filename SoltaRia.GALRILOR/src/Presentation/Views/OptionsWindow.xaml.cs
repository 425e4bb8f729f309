using System.ComponentModel.Composition;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IOptionsView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class OptionsWindow : Window, IOptionsView
    {
        public OptionsWindow()
        {
            InitializeComponent();
        }

        public void FocusFirstControl()
        {
            Pages.Focus();
        }

        /// <summary>
        /// A hidden owner (the web server window started in the tray) is not taken: WPF refuses
        /// one that was never shown.
        /// </summary>
        public void ShowDialog(object owner)
        {
            var window = owner as Window;
            Owner = window != null && window.IsVisible ? window : null;
            ShowDialog();
        }
    }
}
