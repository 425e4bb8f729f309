/*
 * A dialog view contract offering focus, showing against an untyped owner, and closing.
 */
using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views.Windows
{
    public interface IFileFinderView : IView
    {
        void FocusFirstControl();
        void ShowDialog(object owner);
        void Close();
    }
}
