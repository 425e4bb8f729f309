using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using SoltaRia.Common;

namespace SoltaRia.GALRILOR.Applications.Controllers
{
    /// <summary>
    /// The web-search site plugins the container holds.
    /// </summary>
    [Export]
    public class PluginController
    {
        [ImportingConstructor]
        public PluginController([ImportMany] IEnumerable<ISitePlugin> sitePlugins)
        {
            SitePlugins = new ObservableCollection<ISitePlugin>(sitePlugins);
        }

        public ObservableCollection<ISitePlugin> SitePlugins { get; }
    }
}
