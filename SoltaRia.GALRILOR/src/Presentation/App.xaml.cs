/*
 * Starts the program by building a MEF container from this assembly's parts, sharing it through
 * ApplicationController, opening the library database and choosing the main window from the user
 * settings. The order matters: the container must be handed to ApplicationController before any
 * export is resolved, and the data folder must exist before the library file is opened. A failure
 * anywhere inside the try is shown and shuts the program down. On exit the settings are saved and
 * the container is disposed.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.ViewModels;
using SoltaRia.GALRILOR.Domain;

namespace SoltaRia.GALRILOR.Presentation
{
    /// <summary>
    /// The start: composes the program's parts, hands the container to ApplicationController,
    /// opens the library and shows the shell, or the web server window when the settings say so.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The library file, in the program's data folder.
        /// </summary>
        private static readonly string LibraryPath = Path.Combine(ApplicationConstants.AemdataPath, "library.sdf");

        private CompositionContainer container;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // DisableSilentRejection makes a part with an unsatisfied import throw when it is
            // resolved below, instead of being quietly left out, so the catch reports it.
            container = new CompositionContainer(new AssemblyCatalog(typeof(App).Assembly), CompositionOptions.DisableSilentRejection);
            ApplicationController.Container = container;
            try
            {
                Directory.CreateDirectory(ApplicationConstants.AemdataPath);
                // The .sdf file is opened through a SQL Server Compact connection string, where
                // Max Database Size is in megabytes.
                container.GetExportedValue<EntityService>().Open(new BookLibraryEntities("Data Source=" + LibraryPath + ";Max Database Size=2000"));
                var settings = container.GetExportedValue<IUserSettingsService>();
                if (!string.IsNullOrEmpty(settings.CoverFolder))
                {
                    Directory.CreateDirectory(settings.CoverFolder);
                }
                if (settings.StartAsWebServer)
                {
                    var webServer = container.GetExportedValue<WebServerStandaloneViewModel>();
                    // MainWindow is set before Show or Hide because MessageService uses it as the
                    // owner of message boxes while it is visible.
                    MainWindow = (Window)webServer.View;
                    if (settings.IsAutoHideWebServer)
                    {
                        webServer.Hide();
                    }
                    else
                    {
                        webServer.Show();
                    }
                }
                else
                {
                    var shell = container.GetExportedValue<ShellViewModel>();
                    MainWindow = (Window)shell.View;
                    shell.Show();
                }
            }
            catch (Exception exception)
            {
                ApplicationController.ShowError(exception);
                Shutdown();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // container is null only if startup stopped before it was built.
            container?.GetExportedValue<IUserSettingsService>().Save();
            container?.Dispose();
            base.OnExit(e);
        }
    }
}
