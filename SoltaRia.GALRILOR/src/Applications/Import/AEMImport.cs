using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Repository;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Domain;

namespace SoltaRia.GALRILOR.Applications.Import
{
    /// <summary>
    /// Reads the books of another catalogue file (SQLite) through the one query of the derived class, which returns
    /// a row per book with the columns Title, ISBN, Publisher, Series, Genres and Authors (several genres or authors
    /// joined by '|'). The genre, publisher and series lists offered as filters come from the same rows.
    /// </summary>
    internal abstract class AEMImport : IAEMImport
    {
        private readonly SQLiteConnection connection;
        private readonly Dictionary<Book, DataRow> bookRows = new Dictionary<Book, DataRow>();
        private DataTable rows;

        protected AEMImport(string path)
        {
            DBPath = path;
            connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = path, ReadOnly = true }.ConnectionString);
            connection.Open();
        }

        protected abstract string BooksQuery { get; }

        public List<Book> ImportBooks { get; } = new List<Book>();
        public bool IsCancel { get; set; }
        public bool IsSelectGenres { get; set; }
        public bool IsSelectPublishers { get; set; }
        public bool IsSelectSeries { get; set; }
        public string SelectedGenre { get; set; }
        public string SelectedPublisher { get; set; }
        public string SelectedSeries { get; set; }
        public string DBPath { get; set; }

        private DataTable Rows
        {
            get
            {
                if (rows == null)
                {
                    rows = new DataTable();
                    using (var adapter = new SQLiteDataAdapter(BooksQuery, connection))
                    {
                        adapter.Fill(rows);
                    }
                }
                return rows;
            }
        }

        public DataTable LoadTableGenres() => LoadValues("Genres");

        public DataTable LoadTableSeries() => LoadValues("Series");

        public DataTable LoadTablePublishers() => LoadValues("Publisher");

        /// <summary>
        /// Books of the rows that pass the chosen filters, with Title and ISBNs; a book whose ISBN-13 is already in the
        /// library is flagged. The rest is filled by FillBook for the books kept.
        /// </summary>
        public void LoadBooks()
        {
            ImportBooks.Clear();
            bookRows.Clear();
            var entityService = ApplicationController.Container.GetExportedValue<IEntityService>();
            foreach (DataRow row in Rows.Rows)
            {
                if (IsCancel)
                {
                    break;
                }
                if (IsSelectGenres && !Values(row, "Genres").Contains(SelectedGenre) || IsSelectPublishers && !Values(row, "Publisher").Contains(SelectedPublisher)
                    || IsSelectSeries && !Values(row, "Series").Contains(SelectedSeries))
                {
                    continue;
                }
                var bookManager = new BookManager(row["Title"] as string);
                var isbn13 = ISBN.GetISBN13fromText(row["ISBN"] as string ?? string.Empty, true);
                if (!string.IsNullOrEmpty(isbn13))
                {
                    bookManager.SetISBN13(isbn13);
                    bookManager.SetISBN10(ISBN.ConvertISBN13ToISBN10(isbn13));
                    bookManager.Book.IsISBN13Exists = entityService.BooksRepository.FindBooksByIsbn13(bookManager.Book.ISBN13).Any();
                }
                ImportBooks.Add(bookManager.Book);
                bookRows[bookManager.Book] = row;
            }
        }

        public void FillBook(Book book)
        {
            var row = bookRows[book];
            var bookManager = new BookManager(book);
            foreach (var author in Values(row, "Authors"))
            {
                bookManager.AddAuthorByName(author);
            }
            bookManager.SetPublisherByName(row["Publisher"] as string);
            bookManager.SetSeriesByName(row["Series"] as string);
            bookManager.AddGenres(Values(row, "Genres"));
        }

        public void CloseConnection()
        {
            connection.Close();
        }

        private static string[] Values(DataRow row, string column)
        {
            return (row[column] as string ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The distinct values of the column, sorted, in the column "Value" the dialog reads.
        /// </summary>
        private DataTable LoadValues(string column)
        {
            var table = new DataTable();
            table.Columns.Add("Value");
            foreach (var value in Rows.Rows.Cast<DataRow>().SelectMany(r => Values(r, column)).Distinct().OrderBy(v => v))
            {
                table.Rows.Add(value);
            }
            return table;
        }
    }

    /// <summary>
    /// A library of this program (.galrilor): the tables and columns the current library has (Book, Author and
    /// AuthorBook, Publisher, Series, Genre and GenreBook).
    /// </summary>
    internal class AEMv2Import : AEMImport
    {
        public AEMv2Import(string path) : base(path)
        {
        }

        protected override string BooksQuery =>
            "SELECT Book.Title, COALESCE(Book.ISBN13, Book.ISBN10) AS ISBN, Publisher.Name AS Publisher, Series.Name AS Series, " +
            "(SELECT group_concat(Genre.Name, '|') FROM GenreBook INNER JOIN Genre ON Genre.GenreId = GenreBook.GenreId WHERE GenreBook.BookId = Book.BookId) AS Genres, " +
            "(SELECT group_concat(Author.Name, '|') FROM AuthorBook INNER JOIN Author ON Author.AuthorId = AuthorBook.AuthorId WHERE AuthorBook.BookId = Book.BookId) AS Authors " +
            "FROM Book LEFT OUTER JOIN Publisher ON Publisher.PublisherId = Book.PublisherId LEFT OUTER JOIN Series ON Series.SeriesId = Book.SeriesId ORDER BY Book.Title";
    }

    /// <summary>
    /// The first library format (.galrilor1); no layout of its own is known, so it is read as the second.
    /// </summary>
    internal class AEMv1Import : AEMv2Import
    {
        public AEMv1Import(string path) : base(path)
        {
        }
    }

    /// <summary>
    /// A BookCat catalogue: one table Books holding a row per book in the columns this reader returns.
    /// </summary>
    internal class BookCatImport : AEMImport
    {
        public BookCatImport(string path) : base(path)
        {
        }

        protected override string BooksQuery => "SELECT Title, ISBN, Publisher, Series, Genres, Authors FROM Books ORDER BY Title";
    }
}
