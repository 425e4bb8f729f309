using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views
{
    /// <summary>
    /// Wizard page showing the progress of a running scan, import, export or save.
    /// </summary>
    public interface IScanProgressView : IView
    {
    }
}
