/*
 * A dialog view contract, shown with an untyped owner, that can also select all.
 */
using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views
{
    public interface IAEMImportView : IView
    {
        void FocusFirstControl();
        void ShowDialog(object owner);
        void Close();
        void SelectAll();
    }
}
