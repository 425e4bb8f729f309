/*
 * Backs a modal picker over one kind of library item. The constructor wraps the items in their WPF
 * default collection view, SelectItem copies the highlighted item into SelectedItems unless it is
 * already there, and OKHandler records the confirmation before closing the view. ShowDialog
 * therefore returns true once OK has been used and false when the window is closed any other way.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Waf.Applications;
using System.Windows.Data;
using System.Windows.Input;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.GALRILOR.Domain;
using DelegateCommand = SoltaRia.Common.DelegateCommand;

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    /// <summary>
    /// The list of one kind of library items shown as a picker: the view fills SelectedItems and
    /// SelectedItem, OK confirms them.
    /// </summary>
    public class ItemsViewModel<T> : ViewModel<IItemsView>, IItemsViewModel<T> where T : class, IItem
    {
        /// <summary>
        /// This is never set back to false, so a second ShowDialog on the same instance still
        /// returns true if OK was used earlier.
        /// </summary>
        private bool dialogResult;
        private T selectedItem;

        public ItemsViewModel(IItemsView view, IEnumerable<T> items)
            : base(view)
        {
            // GetDefaultView returns the one default view that WPF keeps for this collection, so
            // sorting or filtering it also shows in other bindings to the same collection.
            this.ItemsView = CollectionViewSource.GetDefaultView(items);
            this.OkCommand = new DelegateCommand(this.OKHandler);
        }

        public ICollectionView ItemsView { get; }

        public ContinuousCollection<T> SelectedItems { get; } = new ContinuousCollection<T>();

        public T SelectedItem
        {
            get { return selectedItem; }
            set { SetProperty(ref selectedItem, value); }
        }

        public ICommand AddNewCommand { get; set; }

        public ICommand EditCommand { get; set; }

        public ICommand CleanAllCommand { get; set; }

        public ICommand RemoveCommand { get; set; }

        public ICommand RemoveItemsCommand { get; set; }

        public ICommand OkCommand { get; set; }

        public bool IsReadOnly { get; set; }

        public void Focus()
        {
            this.ViewCore.FocusFirstControl();
        }

        public bool ShowDialog(object owner)
        {
            this.ViewCore.ShowDialog(owner);
            return this.dialogResult;
        }

        public void OKHandler()
        {
            this.dialogResult = true;
            this.ViewCore.Close();
        }

        /// <summary>
        /// Adds the highlighted item to the picked ones.
        /// </summary>
        public void SelectItem()
        {
            // Contains uses the default equality of T, so the same item is never added twice, and
            // a null SelectedItem adds nothing.
            if (SelectedItem != null && !SelectedItems.Contains(SelectedItem))
            {
                SelectedItems.Add(SelectedItem);
            }
        }

        public void Refresh()
        {
            this.ViewCore.Refresh();
        }
    }
}
