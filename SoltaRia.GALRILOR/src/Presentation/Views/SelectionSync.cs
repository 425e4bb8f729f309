using System.Collections;
using System.Windows.Controls;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    /// <summary>
    /// Keeps a view model's collection of picked items (bound to a list's Tag) equal to the list's selection.
    /// </summary>
    internal static class SelectionSync
    {
        public static void Apply(IList selected, SelectionChangedEventArgs e)
        {
            foreach (var item in e.RemovedItems)
            {
                selected.Remove(item);
            }
            foreach (var item in e.AddedItems)
            {
                selected.Add(item);
            }
        }
    }
}
