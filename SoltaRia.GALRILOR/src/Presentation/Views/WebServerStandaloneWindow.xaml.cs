/*
 * Window of the web server with a Windows Forms tray icon whose menu items and double-click run
 * commands of the WebServerStandaloneViewModel. The icon is wired up when the DataContext becomes
 * that view model. Its visibility then follows IsTrayIconVisible on every PropertyChanged, and the
 * icon is disposed when the dispatcher shuts down.
 */
using System;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using SoltaRia.GALRILOR.Applications.ViewModels;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    /// <summary>
    /// The web server's window, with its icon in the tray (shown while the view model's
    /// IsTrayIconVisible is set).
    /// </summary>
    [Export(typeof(IWebServerStandaloneView))]
    public partial class WebServerStandaloneWindow : Window, IWebServerStandaloneView
    {
        /// <summary>
        /// Created together with the window, using the system's generic application icon.
        /// </summary>
        private readonly NotifyIcon trayIcon = new NotifyIcon { Icon = SystemIcons.Application, Text = "Web server" };

        public WebServerStandaloneWindow()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => Attach(e.NewValue as WebServerStandaloneViewModel);
            // Disposing the icon at shutdown takes it out of the tray.
            Dispatcher.ShutdownStarted += (sender, e) => trayIcon.Dispose();
        }

        private void Attach(WebServerStandaloneViewModel viewModel)
        {
            // A DataContext that is cleared or set to another type leaves the icon as it was.
            if (viewModel == null)
            {
                return;
            }
            // The window commands are made anew on each read, so they are read when chosen.
            trayIcon.ContextMenu = new ContextMenu(new[]
            {
                Item("Show window", () => viewModel.ShowWindowCommand),
                Item("Hide window", () => viewModel.HideWindowCommand),
                Item("Start web server", () => viewModel.ShellViewModel.StartWebServer),
                Item("Open the library", () => viewModel.StartProgram),
                Item("Options", () => viewModel.ShowOptions),
                Item("Exit", () => viewModel.ExitApplicationCommand)
            });
            // A double-click runs ShowWindowCommand directly, without checking CanExecute.
            trayIcon.DoubleClick += (sender, e) => viewModel.ShowWindowCommand.Execute(null);
            trayIcon.Visible = viewModel.IsTrayIconVisible;
            // Visibility is re-read on any property change, not only on IsTrayIconVisible.
            viewModel.PropertyChanged += (sender, e) => trayIcon.Visible = viewModel.IsTrayIconVisible;
        }

        /// <summary>
        /// Builds a menu item that runs the command with a null parameter only while
        /// CanExecute(null) is true.
        /// </summary>
        private static MenuItem Item(string text, Func<ICommand> command)
        {
            return new MenuItem(text, (sender, e) =>
            {
                // The command is fetched at click time, not when the menu is built.
                var current = command();
                if (current.CanExecute(null))
                {
                    current.Execute(null);
                }
            });
        }
    }
}
