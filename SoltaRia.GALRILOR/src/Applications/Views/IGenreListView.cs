/*
 * View contract for a genre list dialog: focus, modal show and close.
 */
using System;

namespace SoltaRia.GALRILOR.Applications.Views
{
    public interface IGenreListView : System.Waf.Applications.IView
    {
        void FocusFirstControl();
        void ShowDialog(Object owner);
        void Close();
    }
}
