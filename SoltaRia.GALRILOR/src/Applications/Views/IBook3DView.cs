/*
 * A view contract whose only extra member asks it to save state.
 */
using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views
{
    public interface IBook3DView : IView
    {
        void SaveState();
    }
}
