/*
 * Gives each kind of library item an exported picker controller. The controller hands its items
 * and a view from the container to an ItemsViewModel, shows it modally and copies out the
 * selection. Authors, tags, publishers and series use the plain items view over their full list.
 * Genres swap in the tree view and pass only genres without a parent.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.ViewModels;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.GALRILOR.Domain;

namespace SoltaRia.GALRILOR.Applications.Controllers
{
    /// <summary>
    /// Opens the library's items of one kind as a picker and keeps what was picked.
    /// </summary>
    public abstract class ItemsController<T> where T : class, IItem
    {
        /// <summary>
        /// The same sequence is handed to every view model this controller creates.
        /// </summary>
        private readonly IEnumerable<T> items;

        protected ItemsController(IEnumerable<T> items)
        {
            this.items = items;
        }

        /// <summary>
        /// Empty rather than null until ShowDialog has run once.
        /// </summary>
        public IEnumerable<T> SelectedItems { get; private set; } = Enumerable.Empty<T>();

        public T SelectedItem { get; private set; }

        /// <summary>
        /// True when the picker was confirmed in select mode; the picked items are then in
        /// SelectedItems and SelectedItem.
        /// </summary>
        public bool ShowDialog(object owner, bool selectMode)
        {
            var viewModel = new ItemsViewModel<T>(CreateView(), items);
            // Cancelling gives false, and so does confirming outside select mode.
            var result = viewModel.ShowDialog(owner) && selectMode;
            // The selection is copied even when result is false, so after a cancel both properties
            // hold whatever the view model last had. ToList keeps a snapshot of it.
            SelectedItems = viewModel.SelectedItems.ToList();
            SelectedItem = viewModel.SelectedItem;
            return result;
        }

        /// <summary>
        /// Resolved on each call, so each dialog uses whatever instance the container exports then.
        /// </summary>
        protected virtual IItemsView CreateView()
        {
            return ApplicationController.Container.GetExportedValue<IItemsView>();
        }
    }

    [Export]
    public class AuthorController : ItemsController<Author>
    {
        [ImportingConstructor]
        public AuthorController(IEntityService entityService) : base(entityService.Authors)
        {
        }
    }

    [Export]
    public class TagController : ItemsController<Tag>
    {
        [ImportingConstructor]
        public TagController(IEntityService entityService) : base(entityService.Tags)
        {
        }
    }

    [Export]
    public class PublisherController : ItemsController<Publisher>
    {
        [ImportingConstructor]
        public PublisherController(IEntityService entityService) : base(entityService.Publishers)
        {
        }
    }

    [Export]
    public class SeriesController : ItemsController<Series>
    {
        [ImportingConstructor]
        public SeriesController(IEntityService entityService) : base(entityService.Seriess)
        {
        }
    }

    /// <summary>
    /// Genres are picked in a tree, from the top genres down.
    /// </summary>
    [Export]
    public class GenreController : ItemsController<Genre>
    {
        /// <summary>
        /// Genres with a ParentGenre are left out of the sequence handed to the base.
        /// </summary>
        [ImportingConstructor]
        public GenreController(IEntityService entityService) : base(entityService.Genres.Where(g => g.ParentGenre == null))
        {
        }

        /// <summary>
        /// Only the view changes; ShowDialog otherwise runs as for the other kinds.
        /// </summary>
        protected override IItemsView CreateView()
        {
            return ApplicationController.Container.GetExportedValue<IGenreTreeView>();
        }
    }
}
