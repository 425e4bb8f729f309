using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Waf.Applications;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Applications.ViewModels.BookPresenter;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    /// <summary>
    /// The main window: the book presenter, the option pages and the web server.
    /// </summary>
    [Export]
    public class ShellViewModel : ViewModel<IShellView>
    {
        [ImportingConstructor]
        public ShellViewModel(IShellView view, BookPresenterViewModel bookPresenter) : base(view)
        {
            BookPresenter = bookPresenter;
        }

        public BookPresenterViewModel BookPresenter { get; }

        /// <summary>
        /// The main window, the owner of the dialogs opened from it.
        /// </summary>
        public object PresenterView
        {
            get { return View; }
        }

        public void Show()
        {
            ViewCore.Show();
        }

        public void LoadComplete()
        {
        }

        public void StartWebServerMethod()
        {
        }

        public void ShowOptionsWindow(int page)
        {
            ShowOptionsWindow(page, View);
        }

        public void ShowOptionsWindow(int page, object owner)
        {
        }

        /// <summary>
        /// Opens the page where a higher edition can be bought; nothing here raises the edition.
        /// </summary>
        public void ShowBuyNow(AVersion version)
        {
            Process.Start(ApplicationConstants.BuyNowUrl);
        }
    }
}
