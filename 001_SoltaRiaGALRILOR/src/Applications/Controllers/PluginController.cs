using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Applications.Services;

namespace SoltaRia.GALRILOR.Applications.Controllers
{
    /// <summary>
    /// The web-search site plugins: the ISitePlugin exports of the assemblies in the Plugins folder beside the
    /// program.
    /// </summary>
    [Export]
    public class PluginController
    {
        public const string PluginsFolder = "Plugins";

        [ImportingConstructor]
        public PluginController(IUserSettingsService settingsService)
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PluginsFolder);
            SitePlugins = Directory.Exists(folder)
                ? new ObservableCollection<ISitePlugin>(new CompositionContainer(new DirectoryCatalog(folder)).GetExportedValues<ISitePlugin>())
                : new ObservableCollection<ISitePlugin>();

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
