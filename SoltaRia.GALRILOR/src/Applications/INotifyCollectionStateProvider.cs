namespace SoltaRia.GALRILOR.Applications;

/// <summary>
/// Provides notifications for changes in collection state (expanded/collapsed).
/// Used to track UI state changes for collection controls.
/// </summary>
interface INotifyCollectionStateProvider
{
    /// <summary>
    /// Gets or sets the requested state for the collection control.
    /// </summary>
    NotifyCollectionAction RequestedState { get; set; }
}

/// <summary>
/// Specifies the action to take on a collection UI element.
/// </summary>
enum NotifyCollectionAction : int
{
    /// <summary>
    /// No action specified.
    /// </summary>
    None,
    
    /// <summary>
    /// Expands the collection UI element.
    /// </summary>
    Expand,
    
    /// <summary>
    /// Collapses the collection UI element.
    /// </summary>
    Collapse,
    
    /// <summary>
    /// Indicates items were added to the collection.
    /// </summary>
    Add,
    
    /// <summary>
    /// Indicates items might have been removed from the collection.
    /// </summary>
    Remove,
    
    /// <summary>
    /// The entire collection has been changed.
    /// </summary>
    Reset,
    
    /// <summary>
    /// An item in the collection has been replaced.
    /// </summary>
    Replace
}
