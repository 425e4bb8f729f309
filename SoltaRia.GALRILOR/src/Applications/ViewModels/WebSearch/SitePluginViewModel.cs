/*
 * Wraps a site plugin for a list of selectable sites. IsChecked passes straight through to the
 * plugin and raises change notification, and UnCheck clears the flag through that same setter.
 */
namespace SoltaRia.GALRILOR.Applications.ViewModels.WebSearch
{
    using SoltaRia.Common;
    using System.Waf.Foundation;
    using System.Windows.Input;

    public class SitePluginViewModel : Model
    {
        public SitePluginViewModel(ISitePlugin sitePlugin)
        {
            SitePlugin = sitePlugin;
            UnCheck = new DelegateCommand(()=> { IsChecked = false;});
        }

        public ISitePlugin SitePlugin { get; set; }
        
        public bool IsChecked
        {
            get { return SitePlugin.IsChecked; }
            set
            {
                // The flag is stored on the plugin itself, so every holder of the same plugin
                // object sees the change.
                SitePlugin.IsChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public byte[] Icon => SitePlugin.Icon;

        public string SiteName => SitePlugin.SiteName;

        public string Country => SitePlugin.Country;

        public ICommand UnCheck { get; set; }
    }
}
