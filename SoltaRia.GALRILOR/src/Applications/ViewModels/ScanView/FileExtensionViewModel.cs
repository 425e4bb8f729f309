using System.Waf.Foundation;
using System.Windows.Input;

namespace SoltaRia.GALRILOR.Applications.ViewModels.ScanView
{
    /// <summary>
    /// A file extension (with its dot) the scan may look for.
    /// </summary>
    public class FileExtensionViewModel : Model
    {
        private bool isChecked;

        public FileExtensionViewModel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool IsChecked
        {
            get { return isChecked; }
            set { SetProperty(ref isChecked, value); }
        }

        public ICommand Remove { get; set; }
    }
}
