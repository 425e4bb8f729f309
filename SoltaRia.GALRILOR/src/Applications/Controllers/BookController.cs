using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Domain;

namespace SoltaRia.GALRILOR.Applications.Controllers
{
    /// <summary>
    /// Work on single books: linking authors and genres, checking a book before it is kept, and
    /// the books selected in the main list.
    /// </summary>
    [Export]
    public class BookController
    {
        /// <summary>
        /// Filled by the book list with the books the user has selected.
        /// </summary>
        public ObservableCollection<Book> SelectedBooks { get; } = new ObservableCollection<Book>();

        /// <summary>
        /// Writes the library's changes; false when writing failed.
        /// </summary>
        public static bool Save()
        {
            return ApplicationController.Container.GetExportedValue<IEntityController>().Save();
        }

        /// <summary>
        /// Links the genre to the book unless it is linked already; save writes the library after.
        /// </summary>
        public static void AddGenre(Genre genre, Book book, bool save)
        {
            Add(book.Genres, genre, save);
        }

        public static void AddAuthor(Author author, Book book, bool save)
        {
            Add(book.Authors, author, save);
            book.UpdateAuthors();
        }

        /// <summary>
        /// True when the book meets its rules. A new book is stamped with the date it is added.
        /// </summary>
        public bool ValidateBook(Book book, bool isNew)
        {
            if (isNew && book.DateAdd == null)
            {
                book.DateAdd = DateTime.Now;
            }
            return book.IsValid;
        }

        private static void Add<T>(ICollection<T> items, T item, bool save)
        {
            if (item != null && !items.Contains(item))
            {
                items.Add(item);
            }
            if (save)
            {
                Save();
            }
        }
    }
}
