/*
 * Wraps an IPluginBase for display in a selectable list. Site and Version are read straight from
 * the wrapped plugin, while Index, Name, CreationTime and FullPath are plain values set by the
 * caller. ToString returns Site, so list controls show the site.
 */
using System;
using System.ComponentModel.Composition;
using System.Waf.Foundation;
using AmazonHelper;

namespace SoltaRia.GALRILOR.Applications
{
    public class Plugin : Model
    {
        private readonly IPluginBase plugin;
        public Plugin(IPluginBase plugin)
        {
            this.plugin = plugin;
        }

        public IPluginBase PluginBase { get { return plugin; } }

        public string Site { get { return plugin.Site; } }

        public int Index { get; set; }

        private bool isChecked;

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                // The notification is raised on every set, even when the value is unchanged.
                isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public string Name { get; set; }
        public string Version { get { return plugin.Version; } }

        public DateTime CreationTime { get; set; }
        public string FullPath { get; set; }

        public override string ToString()
        {
            return Site;
        }
    }

}
