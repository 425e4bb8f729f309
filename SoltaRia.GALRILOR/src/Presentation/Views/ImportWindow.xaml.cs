/*
 * Modal window of the import wizard, exported as a new instance per request and opened over an
 * optional owner.
 */
using System.ComponentModel.Composition;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IImportRootWindow)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ImportWindow : Window, IImportRootWindow
    {
        public ImportWindow()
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
