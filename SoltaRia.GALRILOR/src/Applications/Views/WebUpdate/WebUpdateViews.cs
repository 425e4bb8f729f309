using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views.WebUpdate
{
    /// <summary>
    /// The bulk web-update dialog; its pages are shown in turn inside it.
    /// </summary>
    public interface IWebUpdateRootWindow : IWindow
    {
    }

    /// <summary>
    /// Start page: the site, the search options and the books to update.
    /// </summary>
    public interface IWebUpdateView : IView
    {
    }
}
