using System.ComponentModel.Composition.Hosting;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Controllers;

namespace SoltaRia.GALRILOR.Presentation
{
    /// <summary>
    /// The start: composes the program's parts and hands the container to ApplicationController.
    /// </summary>
    public partial class App : Application
    {
        private CompositionContainer container;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            container = new CompositionContainer(new AssemblyCatalog(typeof(App).Assembly), CompositionOptions.DisableSilentRejection);
            ApplicationController.Container = container;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            container?.Dispose();
            base.OnExit(e);
        }
    }
}
