/*
 * A dialog view contract that can also be told to refresh itself.
 */
using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views.Windows
{
    public interface IDriveListView : IView
    {
        void FocusFirstControl();
        void ShowDialog(object owner);
        void Close();
        void Refresh();
    }
}
