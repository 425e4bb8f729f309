/*
 * Export dialog window, created anew for every request. ShowDialog sets an owner only when it is
 * given a Window.
 */
using System.ComponentModel.Composition;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IExportWindow)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ExportWindow : Window, IExportWindow
    {
        public ExportWindow()
        {
            InitializeComponent();
        }

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }
    }
}
