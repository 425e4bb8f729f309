/*
 * Contract for a list view model over items of type T, which must be a class implementing IItem so
 * every item has a Name and Refresh; it exposes a collection view, single and multiple selection,
 * editing commands, a read-only flag and dialog display returning a bool.
 */
using SoltaRia.GALRILOR.Domain;
using SoltaRia.Common;
using System.ComponentModel;
using System.Windows.Input;

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    public interface IItemsViewModel<T> where T : class, IItem
    {
        ICollectionView ItemsView { get; }

        ContinuousCollection<T> SelectedItems { get; }

        T SelectedItem { get; set; }

        ICommand AddNewCommand { get; set; }

        ICommand EditCommand { get; set; }

        ICommand CleanAllCommand { get; set; }

        ICommand RemoveCommand { get; set; }

        ICommand OkCommand { get; set; }

        bool IsReadOnly { get; set; }

        void Focus();

        bool ShowDialog(object owner);

        void OKHandler();

        object View { get; }

        ICommand RemoveItemsCommand { get; set; }

        void SelectItem();

        void Refresh();
    }
}
