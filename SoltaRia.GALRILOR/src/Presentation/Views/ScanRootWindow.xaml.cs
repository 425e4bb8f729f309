/*
 * Modal scan dialog whose SelectAll acts on the page it currently hosts.
 */
using System.ComponentModel.Composition;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IScanRootWindow)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ScanRootWindow : Window, IScanRootWindow
    {
        public ScanRootWindow()
        {
            InitializeComponent();
        }

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        /// <summary>
        /// This does nothing unless the hosted page's Content is a ScanResultView, so it has no
        /// effect while another page is shown.
        /// </summary>
        public void SelectAll()
        {
            (page.Content as ScanResultView)?.SelectAll();
        }
    }
}
