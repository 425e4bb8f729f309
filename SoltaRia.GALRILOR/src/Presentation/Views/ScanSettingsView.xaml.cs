/*
 * Settings page of the scan, exported as a new instance per request, with no code beyond loading
 * its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IScanSettingsView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ScanSettingsView : UserControl, IScanSettingsView
    {
        public ScanSettingsView()
        {
            InitializeComponent();
        }
    }
}
