/*
 * Same dialog members as the others, but this one does not extend IView.
 */
using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views
{
    public interface IGenreView
    {
        void FocusFirstControl();
        void ShowDialog(object owner);
        void Close();
    }
}
