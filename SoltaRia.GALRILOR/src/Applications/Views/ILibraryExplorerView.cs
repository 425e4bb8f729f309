using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views
{
    /// <summary>
    /// The library explorer: the pane buttons and the pane shown.
    /// </summary>
    public interface ILibraryExplorerView : IView
    {
    }
}
