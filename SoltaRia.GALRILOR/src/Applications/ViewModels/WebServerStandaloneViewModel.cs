/*
 * A view model for a window whose close request only hides it, keeping the window alive unless the
 * Exit command triggered the close. Exit also sets IsTrayIconVisible to false. Starting the main
 * program, showing options and starting the web server are all handed to the shared
 * ShellViewModel. Show makes this view the application's main window. Both Show and Hide start the
 * web server when the user settings enable autostart.
 */
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Input;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.Common;
using AlfaReader.ReaderService;
using DelegateCommand = SoltaRia.Common.DelegateCommand;

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    [Export]
    public class WebServerStandaloneViewModel : ViewModel<IWebServerStandaloneView>
    {
        public ShellViewModel ShellViewModel { get; }

        /// <summary>
        /// Set only by the Exit command, so that the Closing handler lets that one close go
        /// through.
        /// </summary>
        private bool isExit;

        private bool isTrayIconVisible = true;

        [ImportingConstructor]
        public WebServerStandaloneViewModel(IWebServerStandaloneView view, ShellViewModel shellViewModel) : base(view)
        {
            ShellViewModel = shellViewModel;
            Help = new DelegateCommand(HelpMethod);
            ShowOptions = new DelegateCommand(ShowOptionsMethod);
            StartProgram = new DelegateCommand(StartProgramMethod);
            Exit = new System.Waf.Applications.DelegateCommand(() =>
            {
                // The flag must be set before Close, because Close raises Closing synchronously
                // and would otherwise be cancelled.
                isExit = true;
                IsTrayIconVisible = false;
                ViewCore.Close();
            });
            ViewCore.Closing += ViewCore_Closing;
        }

        void ViewCore_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            
            // Every close attempt hides the window, and any close not started by Exit is
            // cancelled, so the view stays hidden but reusable.
            ViewCore.Hide();
            if (!isExit)
            {
                e.Cancel = true;
            }

        }

        void StartProgramMethod()
        {
            ShellViewModel.LoadComplete();
            ShellViewModel.Show();
        }

        public ICommand Help { get; set; }

        public ICommand Exit { get; set; }

        public ICommand ShowOptions { get; set; }

        public ICommand StartProgram { get; set; }

        public bool IsTrayIconVisible
        {
            get { return isTrayIconVisible; }
            set
            {
                isTrayIconVisible = value;
                RaisePropertyChanged("IsTrayIconVisible");
            }
        }
        void ShowOptionsMethod()
        {
            ShellViewModel.ShowOptionsWindow(5, ViewCore);
        }

        void HelpMethod()
        {
            ApplicationController.Container.GetExportedValue<IHelpService>().OpenHelp(ViewCore);
        }

        public void Show()
        {
            // With this view as MainWindow and OnMainWindowClose, a close that is not cancelled,
            // as after Exit, ends the application.
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            Application.Current.MainWindow = View as Window;
            ViewCore.Show();
            if (ApplicationController.Container.GetExportedValue<IUserSettingsService>().IsAutostartWebServer)
            {
                ShellViewModel.StartWebServerMethod(); 
            }
        }

        public void Hide()
        {
            ViewCore.Hide();
            if (ApplicationController.Container.GetExportedValue<IUserSettingsService>().IsAutostartWebServer)
            {
                ShellViewModel.StartWebServerMethod();
            }
            
        }

        public ICommand ShowWindowCommand
        {
            // A new command is built on each read. Its CanExecute checks IsVisible, so it is
            // enabled only while the window is hidden.
            get { return new DelegateCommand(() => ViewCore.Show(), () => !ViewCore.IsVisible); }
        }

        public ICommand HideWindowCommand
        {
            get { return new DelegateCommand(() => ViewCore.Hide(), () => ViewCore.IsVisible); }
        }

        public ICommand ExitApplicationCommand
        {
            get { return new DelegateCommand(() => Application.Current.Shutdown()); }
        }
    }
}
