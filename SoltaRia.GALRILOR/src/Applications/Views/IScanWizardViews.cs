using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views
{
    /// <summary>
    /// Scan wizard page: the folder to scan.
    /// </summary>
    public interface ISelectFolderView : IView
    {
    }

    /// <summary>
    /// Scan wizard page: the file extensions to look for.
    /// </summary>
    public interface ISelectExtensionsView : IView
    {
    }

    /// <summary>
    /// Scan wizard page: what to read from the files.
    /// </summary>
    public interface IScanSettingsView : IView
    {
    }

    /// <summary>
    /// Scan wizard page: the files found, to save as books.
    /// </summary>
    public interface IScanResultView : IView
    {
    }
}
