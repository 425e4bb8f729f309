/*
 * Progress page of the scan, exported as a new instance per request, with no code beyond loading
 * its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IScanProgressView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ScanProgressView : UserControl, IScanProgressView
    {
        public ScanProgressView()
        {
            InitializeComponent();
        }
    }
}
