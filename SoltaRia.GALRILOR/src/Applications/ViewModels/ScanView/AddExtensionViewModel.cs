using System.Waf.Applications;
using System.Windows.Input;
using SoltaRia.GALRILOR.Applications.Views;
using DelegateCommand = SoltaRia.Common.DelegateCommand;

namespace SoltaRia.GALRILOR.Applications.ViewModels.ScanView
{
    /// <summary>
    /// Asks for a file extension to add to the scan's list.
    /// </summary>
    public class AddExtensionViewModel : ViewModel<IAddExtensionView>
    {
        private bool dialogResult;

        public AddExtensionViewModel(IAddExtensionView view)
            : base(view)
        {
            OkCommand = new DelegateCommand(() =>
            {
                dialogResult = !string.IsNullOrWhiteSpace(ExtensionName?.Trim('.'));
                ViewCore.Close();
            });
        }

        public string ExtensionName { get; set; }

        public ICommand OkCommand { get; }

        /// <summary>
        /// True when the user confirmed a name that is more than dots.
        /// </summary>
        public bool ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
            return dialogResult;
        }
    }
}
