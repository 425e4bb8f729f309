/*
 * Dialog view for ISBN retrieval, where BeginInitManual and EndInitManual bracket each
 * progress-dialog run.
 */
using System.Windows;
using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views
{
    public interface IRetrieveISBNView :  IView
    {
        void FocusFirstControl();
        void ShowDialog(object owner);
        void Close();

        void BeginInitManual();
        void EndInitManual();
    }
}
