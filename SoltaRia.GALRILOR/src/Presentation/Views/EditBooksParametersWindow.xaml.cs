/*
 * Dialog window for editing parameters of several books. Focus goes to the first child of the
 * fields panel, which must hold at least one child or Children[0] throws.
 */
using System.ComponentModel.Composition;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IEditBooksParametersView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class EditBooksParametersWindow : Window, IEditBooksParametersView
    {
        public EditBooksParametersWindow()
        {
            InitializeComponent();
        }

        public void FocusFirstControl()
        {
            fields.Children[0].Focus();
        }

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }
    }
}
