using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views.WebSearchRootView
{
    /// <summary>
    /// The web-search dialog; its pages (results, progress, one found book) are shown in turn inside it.
    /// </summary>
    public interface IWebSearchRootWindow : IWindow
    {
    }

    /// <summary>
    /// Page shown while sites are searched or a found book is loaded or stored.
    /// </summary>
    public interface IWebSearchProgressView : IView
    {
    }

    /// <summary>
    /// Page showing one found book for editing before it is added or applied.
    /// </summary>
    public interface ISearchWebBookView : IView
    {
    }
}
