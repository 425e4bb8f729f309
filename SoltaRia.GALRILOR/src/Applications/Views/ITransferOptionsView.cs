using System.Waf.Applications;
using System.Windows.Controls;

namespace SoltaRia.GALRILOR.Applications.Views;

/// <summary>
/// Interface for the Transfer Options dialog view.
/// </summary>
public interface ITransferOptionsView : IView
{
    /// <summary>
    /// Sets focus to the first control in the view.
    /// </summary>
    void FocusFirstControl();
    
    /// <summary>
    /// Shows the dialog with the specified owner window.
    /// </summary>
    /// <param name="owner">The owner window.</param>
    void ShowDialog(object owner);
    
    /// <summary>
    /// Closes the dialog.
    /// </summary>
    void Close();
}
