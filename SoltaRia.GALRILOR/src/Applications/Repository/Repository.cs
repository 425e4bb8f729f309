/*
 * Keeps one kind of library entity in a synchronized observable collection and finds items by id
 * or by name through delegates given when it is built. Names are trimmed and compared ordinally,
 * ignoring case. GetByNameOrCreate and GetByLetterOrCreate lock the collection, so the lookup and
 * the add that follows it happen as one step. BooksRepository adds lists of values, ISBN search
 * and saving through a delegate. DrivesRepository finds drives by serial, or by the letter of a
 * path root, and reads volume data for new ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Domain;

namespace SoltaRia.GALRILOR.Applications.Repository
{
    /// <summary>
    /// Entities of one kind held in memory; names match ignoring case and surrounding blanks.
    /// </summary>
    public class Repository<T> : IRepository<T> where T : class
    {
        /// <summary>
        /// These delegates give the id, the name to match, and a new item from a trimmed name, and
        /// each subclass supplies them.
        /// </summary>
        private readonly Func<T, Guid> getId;
        private readonly Func<T, string> getName;
        private readonly Func<string, T> create;

        public Repository(SyncObservableCollection<T> items, Func<T, Guid> getId, Func<T, string> getName, Func<string, T> create)
        {
            SyncItems = items;
            this.getId = getId;
            this.getName = getName;
            this.create = create;
        }

        public SyncObservableCollection<T> SyncItems { get; }

        public T Find(Guid id)
        {
            // A linear scan that gives null when no item has the id.
            return SyncItems.FirstOrDefault(item => getId(item) == id);
        }

        public T GetById(Guid id)
        {
            return Find(id);
        }

        public T GetByName(string name)
        {
            name = name?.Trim();
            // "  tolkien " matches "Tolkien". A null or blank name gives null without scanning,
            // and items with null names never match.
            return string.IsNullOrEmpty(name)
                ? null
                : SyncItems.FirstOrDefault(item => string.Equals(getName(item)?.Trim(), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Creates an item with the name and adds it; null for an empty name.
        /// </summary>
        public T Add(string name)
        {
            name = name?.Trim();
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // The create delegate gets the trimmed name, so stored names have no blanks at either
            // end. Nothing here checks for an existing item with that name; GetByNameOrCreate
            // does.
            var item = create(name);
            SyncItems.Add(item);
            return item;
        }

        public T GetByNameOrCreate(string name)
        {
            // The lock makes two callers asking for the same new name get one item. GetByName and
            // Add take no lock themselves.
            lock (SyncItems)
            {
                return GetByName(name) ?? Add(name);
            }
        }
    }

    public class BooksRepository : Repository<Book>
    {
        private readonly Func<bool> save;

        /// <summary>
        /// Books are matched by title, and a book created from a name gets the current time as
        /// DateAdd.
        /// </summary>
        public BooksRepository(SyncObservableCollection<Book> items, Func<bool> save)
            : base(items, b => b.BookId, b => b.Title, title => new Book { Title = title, DateAdd = DateTime.Now })
        {
            this.save = save;
        }

        /// <summary>
        /// Blank values are left out. Distinct is case-sensitive, so "English" and "english" both
        /// appear, and the order is the default culture-aware string order.
        /// </summary>
        public List<string> AvailableLanguages => DistinctValues(b => b.Language);

        public List<string> AvailableFormats => DistinctValues(b => b.Format);

        /// <summary>
        /// A new book, not yet in the library.
        /// </summary>
        public Book Create()
        {
            // The new book is not added to SyncItems; Add or AddRange does that.
            return new Book { DateAdd = DateTime.Now };
        }

        public void Add(Book book)
        {
            SyncItems.Add(book);
        }

        public void AddRange(IEnumerable<Book> books)
        {
            SyncItems.AddRange(books);
        }

        public IEnumerable<Book> FindBooksByIsbn13(string isbn13)
        {
            // Matching is exact and ordinal. Books without an ISBN-13 never match, even when the
            // query is empty, and the result is a list copied at the time of the call.
            return SyncItems.Where(b => !string.IsNullOrEmpty(b.ISBN13) && string.Equals(b.ISBN13, isbn13, StringComparison.Ordinal)).ToList();
        }

        /// <summary>
        /// Writes the changed fields of the books; progress gets the number written.
        /// </summary>
        public bool BulkUpdateBook(List<Book> books, IProgress<int> progress)
        {
            // The books list is not passed to save. It only gives the count that is reported, and
            // 0 is reported when saving fails.
            var saved = save();
            progress?.Report(saved ? books.Count : 0);
            return saved;
        }

        private List<string> DistinctValues(Func<Book, string> value)
        {
            return SyncItems.Select(value).Where(v => !string.IsNullOrWhiteSpace(v)).Distinct().OrderBy(v => v).ToList();
        }
    }

    public class DrivesRepository : Repository<Drive>
    {
        public DrivesRepository(SyncObservableCollection<Drive> items)
            : base(items, d => d.DriveId, d => d.Letter, letter => new Drive { Letter = letter })
        {
        }

        public Drive GetBySerial(string serial)
        {
            // A null serial and an empty serial count as equal, case is ignored, and the first
            // match is returned.
            return SyncItems.FirstOrDefault(d => string.Equals(d.Serial ?? string.Empty, serial ?? string.Empty, StringComparison.OrdinalIgnoreCase));
        }

        public Drive Add(string serial, string letter, string name, string type)
        {
            // Nothing here checks for an existing drive with the same serial or letter.
            var drive = new Drive { Serial = serial, Letter = letter, Name = name, Type = type };
            SyncItems.Add(drive);
            return drive;
        }

        /// <summary>
        /// The drive whose letter is the path root ("C:\"), added with the volume's serial, label
        /// and type when none is known.
        /// </summary>
        public Drive GetByLetterOrCreate(string root)
        {
            lock (SyncItems)
            {
                // The root is matched against the stored letter as given, for example "C:\". An
                // empty root gives null.
                var drive = GetByName(root);
                if (drive != null || string.IsNullOrEmpty(root))
                {
                    return drive;
                }
                var info = new DriveInfo(root);
                // The label is only read when the drive is ready, and is empty otherwise. The type
                // is stored as the DriveType name, for example "Fixed".
                return Add(info.GetSerial(), root, info.IsReady ? info.VolumeLabel : string.Empty, info.DriveType.ToString());
            }
        }
    }
}
