using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views
{
    /// <summary>
    /// Export wizard: the start page where the format is chosen.
    /// </summary>
    public interface IExportStartView : IView
    {
    }

    /// <summary>
    /// Export wizard: a format page; leaving it forward runs the export.
    /// </summary>
    public interface IExportView : IView
    {
    }

    public interface IExportXmlView : IExportView
    {
    }

    public interface IExportTextView : IExportView
    {
    }

    public interface IExportCvsView : IExportView
    {
    }
}
