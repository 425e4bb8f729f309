/*
 * View contract for a thumbnail presenter: refresh, moves of the current item that report success
 * as a bool, and state saving.
 */
using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views
{
    public interface IThumbPresenter : IViewPresenter, IView
    {
        void Refresh();

        void InitThumbPresenter();

        bool MoveCurrentToNext();

        bool MoveCurrentToPrevious();

        bool MoveCurrentToFirst();

        void SaveCurrentState();
    }
}
