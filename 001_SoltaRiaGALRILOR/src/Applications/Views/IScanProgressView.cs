using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views
{
    /// <summary>
    /// Progress page of the scan, import and export wizards, told apart by its type.
    /// </summary>
    public interface IScanProgressView : IView
    {
    }
}
