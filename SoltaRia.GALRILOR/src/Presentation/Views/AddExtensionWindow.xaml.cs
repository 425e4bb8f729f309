/*
 * Dialog window for adding an extension. The extension box takes focus once the window has loaded,
 * and ShowDialog sets an owner only when it is given a Window.
 */
using System.ComponentModel.Composition;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IAddExtensionView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class AddExtensionWindow : Window, IAddExtensionView
    {
        public AddExtensionWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => FocusFirstControl();
        }

        public void FocusFirstControl()
        {
            extensionBox.Focus();
        }

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }
    }
}
