/*
 * Dialog window showing the genre tree. Selection and expansion are set through the genres' own
 * IsSelected and IsExpanded flags, and the tree's selection is written back to the data context's
 * SelectedItem.
 */
using System.ComponentModel.Composition;
using System.Windows;
using SoltaRia.GALRILOR.Applications.ViewModels;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.GALRILOR.Domain;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IGenreTreeView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class GenreTreeWindow : Window, IGenreTreeView
    {
        public GenreTreeWindow()
        {
            InitializeComponent();
        }

        public void FocusFirstControl()
        {
            tree.Focus();
        }

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        public void Refresh()
        {
            tree.Items.Refresh();
        }

        public void SelectItem(Genre genre)
        {
            genre.IsSelected = true;
        }

        /// <summary>
        /// Opens the branches down to the genre and selects it.
        /// </summary>
        public void Search(Genre genre)
        {
            // Walks up to the root, expanding each ancestor so that the genre's item is shown; the
            // genre itself stays collapsed.
            for (var parent = genre.ParentGenre; parent != null; parent = parent.ParentGenre)
            {
                parent.IsExpanded = true;
            }
            SelectItem(genre);
        }

        /// <summary>
        /// The data context must be an IItemsViewModel&lt;Genre&gt; or the cast throws; a selected
        /// item that is not a Genre sets SelectedItem to null.
        /// </summary>
        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((IItemsViewModel<Genre>)DataContext).SelectedItem = e.NewValue as Genre;
        }
    }
}
