using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views
{
    // Pages of the import wizard (ImportRootViewModel), told apart by their type.

    public interface IImportStartView : IView
    {
    }

    public interface ISelectFileView : IView
    {
    }

    public interface IImportResultView : IView
    {
    }
}
