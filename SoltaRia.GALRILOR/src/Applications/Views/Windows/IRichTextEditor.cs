/*
 * A dialog view contract whose text and dialog result callers can read and set.
 */
using System;
using System.Waf.Applications;

namespace SoltaRia.GALRILOR.Applications.Views.Windows
{
    public interface IRichTextEditor : IView
    {
        string Text { get; set; }
        /// <summary>
        /// Nullable, so an unset result differs from true or false.
        /// </summary>
        Nullable<Boolean> DialogResult { get; set; }

        void FocusFirstControl();
        void ShowDialog(object owner);
        void Close();
    }
}
