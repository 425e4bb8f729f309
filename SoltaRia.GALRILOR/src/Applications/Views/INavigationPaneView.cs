using System.Waf.Applications;
using System.Windows.Controls;

namespace SoltaRia.GALRILOR.Applications.Views;

/// <summary>
/// Interface for the navigation pane view that provides access to main sections of the application.
/// </summary>
public interface INavigationPaneView : IView
{
    /// <summary>
    /// Saves the current state of the navigation pane.
    /// </summary>
    void SaveState();
    
    /// <summary>
    /// Refreshes the navigation pane.
    /// </summary>
    void Refresh();
}
