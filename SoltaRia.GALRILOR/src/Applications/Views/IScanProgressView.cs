using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views
{
    /// <summary>
    /// Wizard page showing the progress of a running scan, import or export.
    /// </summary>
    public interface IScanProgressView : IView
    {
    }
}
