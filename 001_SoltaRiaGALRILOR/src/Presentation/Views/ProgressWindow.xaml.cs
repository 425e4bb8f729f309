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
            Owner = owner as Window;
            ShowDialog();
        }
    }
}
