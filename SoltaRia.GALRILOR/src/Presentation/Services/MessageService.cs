/*
 * Shows message boxes on the UI thread, whichever thread calls. Show uses the main window as owner
 * only when it is visible, so a box never attaches to a hidden window, and fills in the program
 * name when no title is given. QuestionService runs all of its dialogs through OnUiThread.
 * HelpService opens help pages by starting the URL with the shell's default handler.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Applications.Services;

namespace SoltaRia.GALRILOR.Presentation.Services
{
    /// <summary>
    /// Message boxes over the main window, shown on the UI thread whichever thread asks.
    /// </summary>
    [Export(typeof(IMessageService))]
    public class MessageService : IMessageService
    {
        public void ShowError(string message)
        {
            Show(message, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        internal static MessageBoxResult Show(string message, MessageBoxButton buttons, MessageBoxImage image,
            MessageBoxResult defaultResult = MessageBoxResult.None, string title = null)
        {
            return OnUiThread(() =>
            {
                var owner = Application.Current?.MainWindow;
                title = title ?? ApplicationConstants.ProgramName;
                return owner != null && owner.IsVisible
                    ? MessageBox.Show(owner, message, title, buttons, image, defaultResult)
                    : MessageBox.Show(message, title, buttons, image, defaultResult);
            });
        }

        internal static T OnUiThread<T>(Func<T> show)
        {
            var dispatcher = Application.Current?.Dispatcher;
            // With no application or dispatcher, or when already on the UI thread, the callback
            // runs directly; otherwise Invoke blocks the caller until the UI thread returns the
            // result.
            return dispatcher == null || dispatcher.CheckAccess() ? show() : dispatcher.Invoke(show);
        }
    }

    /// <summary>
    /// Help pages on the program's help site, opened in the browser; a view's page is named after
    /// its class.
    /// </summary>
    [Export(typeof(IHelpService))]
    public class HelpService : IHelpService
    {
        private const string HelpUrl = "http://help.example/help/";

        public void OpenHelp(IView view)
        {
            // A null view opens the help root; otherwise the page is the type name in lower case,
            // so a view of type ExportWindow opens the page exportwindow.
            OpenHelp(HelpUrl + (view?.GetType().Name.ToLowerInvariant() ?? string.Empty));
        }

        public void OpenHelp(string url)
        {
            Process.Start(url);
        }
    }
}
