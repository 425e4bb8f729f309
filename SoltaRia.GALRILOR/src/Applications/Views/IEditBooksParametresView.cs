/*
 * A dialog view contract that takes an untyped owner and can be focused and closed.
 */
using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views
{
    public interface IEditBooksParametresView : IView
    {
        void FocusFirstControl();
        void ShowDialog(object owner);
        void Close();
    }
}
