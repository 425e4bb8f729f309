/*
 * Keeps the library's books, authors, drives, genres, publishers, series and tags in seven
 * in-memory collections and, once Open is given a library context, passes every add and remove on
 * to that context's sets. Each collection remembers what was inserted since its last Commit. Save
 * flushes the context and then commits all seven; RollBackDatabase removes the remembered items
 * and reverts the context's tracked changes. Open replaces whatever the collections held, so
 * changes meant for the database have to come after it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Linq;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Repository;
using SoltaRia.GALRILOR.Domain;

namespace SoltaRia.GALRILOR.Applications.Services
{
    /// <summary>
    /// Holds the library in memory. With a library open (Open), items added to or removed from
    /// the collections are added to or removed from its context, and Save writes through it;
    /// without one, Save only marks the changes as kept.
    /// </summary>
    [Export]
    [Export(typeof(IEntityService))]
    [Export(typeof(IEntityController))]
    public class EntityService : IEntityService, IEntityController
    {
        private readonly EntityCollection<Book> books = new EntityCollection<Book>();
        private readonly EntityCollection<Author> authors = new EntityCollection<Author>();
        private readonly EntityCollection<Drive> drives = new EntityCollection<Drive>();
        private readonly EntityCollection<Genre> genres = new EntityCollection<Genre>();
        private readonly EntityCollection<Publisher> publishers = new EntityCollection<Publisher>();
        private readonly EntityCollection<Series> series = new EntityCollection<Series>();
        private readonly EntityCollection<Tag> tags = new EntityCollection<Tag>();
        /// <summary>
        /// The seven collections in one array, so suspend, resume, commit and rollback can loop
        /// over them.
        /// </summary>
        private readonly IEntityCollection[] collections;
        /// <summary>
        /// Null until Open; while it is null, Save skips the database and RollBackDatabase only
        /// drops the added items.
        /// </summary>
        private BookLibraryEntities context;

        public EntityService()
        {
            collections = new IEntityCollection[] { books, authors, drives, genres, publishers, series, tags };
            // BooksRepository is handed Save itself as a delegate. The others get a key selector,
            // a name selector and a factory that builds an entity from a name; for authors the
            // name goes into LastName.
            BooksRepository = new BooksRepository(books, Save);
            AuthorsRepository = new Repository<Author>(authors, a => a.AuthorId, a => a.Name, name => new Author { LastName = name });
            DrivesRepository = new DrivesRepository(drives);
            GenresRepository = new Repository<Genre>(genres, g => g.GenreId, g => g.Name, name => new Genre { Name = name });
            PublisherRepository = new Repository<Publisher>(publishers, p => p.PublisherId, p => p.Name, name => new Publisher { Name = name });
            SeriesRepository = new Repository<Series>(series, s => s.SeriesId, s => s.Name, name => new Series { Name = name });
            TagsRepository = new Repository<Tag>(tags, t => t.TagId, t => t.Name, name => new Tag { Name = name });
        }

        public event EventHandler SavingChanges;

        public BooksRepository BooksRepository { get; }
        public Repository<Author> AuthorsRepository { get; }
        public DrivesRepository DrivesRepository { get; }
        public Repository<Genre> GenresRepository { get; }
        public Repository<Publisher> PublisherRepository { get; }
        public Repository<Series> SeriesRepository { get; }
        public Repository<Tag> TagsRepository { get; }

        /// <summary>
        /// Books and SyncBooks return the same object, as does every other plain and Sync* pair.
        /// </summary>
        public SyncObservableCollection<Book> Books => books;
        public SyncObservableCollection<Book> SyncBooks => books;
        /// <summary>
        /// Lazy: each enumeration walks the current books, copying each book's BookFiles with
        /// ToList before yielding them.
        /// </summary>
        public IEnumerable<BookFile> SyncBookFiles => books.SelectMany(b => b.BookFiles.ToList());
        public SyncObservableCollection<Author> Authors => authors;
        public SyncObservableCollection<Genre> Genres => genres;
        public SyncObservableCollection<Genre> SyncGenres => genres;
        public SyncObservableCollection<Publisher> Publishers => publishers;
        public SyncObservableCollection<Publisher> SyncPublishers => publishers;
        public SyncObservableCollection<Series> Seriess => series;
        public SyncObservableCollection<Series> SyncSeriess => series;
        public SyncObservableCollection<Tag> Tags => tags;

        /// <summary>
        /// Fills the collections from an open library (each book with its BookFull).
        /// </summary>
        public void Open(BookLibraryEntities libraryContext)
        {
            // The context is stored first, but each Load attaches its set only after filling, so
            // loaded rows are not added to the set again or counted as new.
            context = libraryContext;
            books.Load(context.Books);
            authors.Load(context.Authors);
            drives.Load(context.Drives);
            genres.Load(context.Genres);
            publishers.Load(context.Publishers);
            series.Load(context.Series);
            tags.Load(context.Tags);
            // BookFull rows are matched to books by BookId. ToDictionary throws if two rows share
            // a BookId, and a book with no row gets null, replacing any BookFull it had.
            var fulls = context.BookFullSet.ToDictionary(f => f.BookId);
            foreach (var book in books)
            {
                book.BookFull = fulls.TryGetValue(book.BookId, out var full) ? full : null;
            }
        }

        public void SuspendNotifications()
        {
            foreach (var collection in collections)
            {
                collection.SuspendNotifications();
            }
        }

        public void ResumeNotifications()
        {
            foreach (var collection in collections)
            {
                collection.ResumeNotifications();
            }
        }

        public bool Save()
        {
            // Handlers run before any write, even with no library open, so whatever they change is
            // part of this save.
            SavingChanges?.Invoke(this, EventArgs.Empty);
            try
            {
                if (context != null)
                {
                    // The collections only track Book entities, never their BookFull. A detached
                    // BookFull is added to BookFullSet here so SaveChanges inserts it; ones
                    // already tracked are left to the change tracker.
                    foreach (var full in books.Select(b => b.BookFull).Where(f => f != null))
                    {
                        if (context.Entry(full).State == EntityState.Detached)
                        {
                            context.BookFullSet.Add(full);
                        }
                    }
                    context.SaveChanges();
                }
                // Commit runs only after SaveChanges succeeded; if it throws, the added lists stay
                // intact so RollBackDatabase can still remove those items.
                foreach (var collection in collections)
                {
                    collection.Commit();
                }
                return true;
            }
            catch (Exception e)
            {
                // Errors are shown to the user and reported as false rather than thrown.
                ApplicationController.ShowError(e);
                return false;
            }
        }

        /// <summary>
        /// Drops what was added since the last save and, with a library open, undoes the other
        /// unsaved changes of its context.
        /// </summary>
        public void RollBackDatabase()
        {
            // Each collection removes what it added since the last Commit. With a context,
            // RemoveItem also calls Remove on the set, which detaches entities still in the Added
            // state.
            foreach (var collection in collections)
            {
                collection.Rollback();
            }
            if (context == null)
            {
                return;
            }
            // ToList takes a snapshot, because changing an entry's state below changes what
            // ChangeTracker.Entries returns.
            foreach (var entry in context.ChangeTracker.Entries().ToList())
            {
                // Added entries are detached so they are not inserted, modified ones get their
                // original values back, and deleted ones become Unchanged so they are not deleted;
                // Unchanged entries are left as they are.
                switch (entry.State)
                {
                    case EntityState.Added:
                        entry.State = EntityState.Detached;
                        break;
                    case EntityState.Modified:
                        entry.CurrentValues.SetValues(entry.OriginalValues);
                        entry.State = EntityState.Unchanged;
                        break;
                    case EntityState.Deleted:
                        entry.State = EntityState.Unchanged;
                        break;
                }
            }
        }

        /// <summary>
        /// Lets the service loop over collections of different entity types.
        /// </summary>
        private interface IEntityCollection
        {
            void SuspendNotifications();

            void ResumeNotifications();

            void Commit();

            void Rollback();
        }

        /// <summary>
        /// Passes its adds and removes on to the context's set, and remembers what was added since
        /// the last Commit.
        /// </summary>
        private class EntityCollection<T> : SyncObservableCollection<T>, IEntityCollection where T : class
        {
            /// <summary>
            /// Items inserted since the last Commit, guarded by a lock on the list itself.
            /// </summary>
            private readonly List<T> added = new List<T>();
            private DbSet<T> set;

            public void Load(DbSet<T> dbSet)
            {
                // The set is null while filling, so neither the old DbSet nor the new one sees the
                // Clear or the AddRange. Commit then forgets the rows just loaded, so a rollback
                // never removes them.
                set = null;
                Clear();
                AddRange(dbSet.ToList());
                Commit();
                set = dbSet;
            }

            public void Commit()
            {
                lock (added)
                {
                    added.Clear();
                }
            }

            public void Rollback()
            {
                // Copied under the lock because each Remove below goes through RemoveItem, which
                // takes items out of added; enumerating added directly would fail as it changes.
                List<T> items;
                lock (added)
                {
                    items = added.ToList();
                }
                foreach (var item in items)
                {
                    // Removes the first equal item; an item that is already gone is skipped.
                    Remove(item);
                }
            }

            protected override void InsertItem(int index, T item)
            {
                // Recorded after the base insert. Because the set is null during Load, only later
                // inserts reach the database.
                base.InsertItem(index, item);
                lock (added)
                {
                    added.Add(item);
                }
                set?.Add(item);
            }

            protected override void RemoveItem(int index)
            {
                // Read before the base removal shifts the indexes. An item that was loaded rather
                // than added is not in added, so it is still removed from the set.
                var item = this[index];
                base.RemoveItem(index);
                lock (added)
                {
                    added.Remove(item);
                }
                set?.Remove(item);
            }
        }
    }
}
