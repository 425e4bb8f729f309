using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Applications.Services;

namespace SoltaRia.GALRILOR.Applications.Controllers
{
    /// <summary>
    /// The web-search site plugins: those the program's container holds and the ISitePlugin exports of the
    /// assemblies in the Plugins folder beside the program.
    /// </summary>
    [Export]
    public class PluginController
    {
        public const string PluginsFolder = "Plugins";

        [ImportingConstructor]
        public PluginController([ImportMany] IEnumerable<ISitePlugin> sitePlugins, IUserSettingsService settingsService)
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PluginsFolder);
            SitePlugins = new ObservableCollection<ISitePlugin>(Directory.Exists(folder)
                ? sitePlugins.Concat(new CompositionContainer(new DirectoryCatalog(folder)).GetExportedValues<ISitePlugin>())
                : sitePlugins);

            // The web search stores the plugins it has listed and the checked ones; a plugin not listed yet keeps
            // its own default.
            foreach (var plugin in SitePlugins)
            {
                if (settingsService.Plugins.Contains(plugin.Name))
                {
                    plugin.IsChecked = settingsService.CheckedPlugins.Contains(plugin.Name);
                }
            }
        }

        public ObservableCollection<ISitePlugin> SitePlugins { get; }
    }
}
