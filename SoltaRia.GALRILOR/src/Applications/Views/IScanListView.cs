using System.Waf.Applications;
using System.Windows.Controls;

namespace SoltaRia.GALRILOR.Applications.Views;

/// <summary>
/// Interface for the Scan List dialog view.
/// </summary>
public interface IScanListView : IView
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
    
    /// <summary>
    /// Refreshes the view's content.
    /// </summary>
    void Refresh();
    
    /// <summary>
    /// Begins manual initialization of the view.
    /// </summary>
    void BeginInitManual();
    
    /// <summary>
    /// Ends manual initialization of the view.
    /// </summary>
    void EndInitManual();
    
    /// <summary>
    /// Selects all items in the view.
    /// </summary>
    void SelectAll();
}
