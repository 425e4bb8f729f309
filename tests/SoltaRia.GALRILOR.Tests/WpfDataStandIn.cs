// Test stand-in for the WPF data types (PresentationFramework) that the web search and scan view models hold as fields:
// WPF does not run under Mono, so this assembly answers for PresentationFramework and these let those view models be built.
// Only what the tests reach is here.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace System.Windows.Data
{
    public delegate void FilterEventHandler(object sender, FilterEventArgs e);

    public class FilterEventArgs : EventArgs
    {
        public object Item { get; }

        public bool Accepted { get; set; }
    }

    public class PropertyGroupDescription : GroupDescription
    {
        public PropertyGroupDescription(string propertyName)
        {
        }

        public override object GroupNameFromItem(object item, int level, CultureInfo culture) => null;
    }

    public class CollectionViewSource
    {
        public object Source { get; set; }

        public bool IsLiveGroupingRequested { get; set; }

        public event FilterEventHandler Filter
        {
            add { }
            remove { }
        }

        public ICollectionView View => null;

        public ObservableCollection<GroupDescription> GroupDescriptions { get; } = new ObservableCollection<GroupDescription>();
    }
}

namespace SoltaRia.GALRILOR.Tests
{
    internal static class WpfDataStandIn
    {
        /// <summary>
        /// Runs before any test: Mono remembers a reference it failed to load, so the answer must be there first.
        /// </summary>
        [ModuleInitializer]
        internal static void AnswerForPresentationFramework()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
                new AssemblyName(e.Name).Name == "PresentationFramework" ? typeof(WpfDataStandIn).Assembly : null;
        }
    }
}
