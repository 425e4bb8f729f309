/*
 * Tests the importers that turn outside book lists into library books: CSV files, a Calibre-style
 * metadata.db, the program's own library files and a Google library XML, plus the import view
 * model for older library files. The provider tests run two steps, ImportBooksAsync reading rows
 * and ConvertAsync turning chosen rows into Book objects, and check both. The constructor puts a
 * book with KnownIsbn into a fresh container before each test, so the source row carrying that
 * ISBN is the one flagged IsISBN13Exists. SQLite files are built in a per-test temp folder through
 * the Execute helpers, and Dispose releases pooled connections before deleting that folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.ViewModels;
using SoltaRia.GALRILOR.Applications.ViewModels.Import;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.GALRILOR.Domain;
using Xunit;

namespace SoltaRia.GALRILOR.Tests
{
    public class ImportTests : IDisposable
    {
        /// <summary>
        /// ISBN-13 of the book the constructor adds. Most sources below carry one row with it, and
        /// that row must be flagged as already present.
        /// </summary>
        private const string KnownIsbn = "9780306406157";
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly IEntityService service;

        public ImportTests()
        {
            ApplicationController.Container = TestContainer.Create(typeof(FakeProgressView));
            service = ApplicationController.Container.GetExportedValue<IEntityService>();
            service.BooksRepository.Add(new Book { Title = "Known", ISBN13 = KnownIsbn });
        }

        public void Dispose()
        {
            // Pooled SQLite connections can keep the database files open, so the pools are cleared
            // first to let Directory.Delete remove the folder.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void CsvRowsBecomeBooksThroughTheChosenColumns()
        {
            var file = Path.Combine(folder, "books.csv");
            // The first row exercises the separators. The quoted title keeps its comma and the
            // hyphens drop out of the ISBN. "Herbert,Frank" gives two authors, SF||Classic two
            // genres, a;b two tags and /x.epub|/x.pdf two files. The second row carries KnownIsbn.
            File.WriteAllText(file, "title,ISBN13,author_sort,Genres,Tags,path\r\n"
                                    + "\"Dune, 1\",978-0-441-01359-3,\"Herbert,Frank\",SF||Classic,a;b,/x.epub|/x.pdf\r\n"
                                    + "Known," + KnownIsbn + ",,,,\r\n");
            // Each header is its own binding path, so every column maps to the field of the same
            // name.
            var template = new Collection<CsvColumn>("title,ISBN13,author_sort,Genres,Tags,path".Split(',').Select(c => new CsvColumn(c, c)).ToList());
            var provider = new ImportCsvProvider(file);

            var rows = provider.ImportBooksAsync(new CancellationTokenSource(), service, template).Result;
            // Only the first row, the Dune row, is converted.
            var book = provider.ConvertAsync(new CancellationTokenSource(), service, rows.Take(1).ToList()).Result.Single();

            Assert.Equal(new[] { false, true }, rows.Select(r => r.IsISBN13Exists));
            Assert.Equal("Dune, 1", book.Title);
            Assert.Equal("9780441013593", book.ISBN13);
            Assert.Equal(new[] { "Herbert", "Frank" }, book.Authors.Select(a => a.Name));
            Assert.Equal(new[] { "SF", "Classic" }, book.Genres.Select(g => g.Name));
            Assert.Equal(new[] { "a", "b" }, book.Tags.Select(t => t.Name));
            Assert.Equal(new[] { "/x.epub", "/x.pdf" }, book.BookFiles.Select(f => f.BookLocation));
        }

        [Fact]
        public void CsvWithAnEmptyTextQualifierKeepsItsQuotes()
        {
            ((UserSettingsService)ApplicationController.Container.GetExportedValue<IUserSettingsService>()).TextQualifier = "";
            // TextQualifier was just set to empty through the concrete settings class. With no
            // qualifier, the quotes around "Dune" stay part of the title.
            var file = Path.Combine(folder, "books.csv");
            File.WriteAllText(file, "title\r\n\"Dune\"\r\n");

            var rows = new ImportCsvProvider(file).ImportBooksAsync(new CancellationTokenSource(), service, new Collection<CsvColumn> { new CsvColumn("title", "title") }).Result;

            Assert.Equal("\"Dune\"", rows.Single().title);
        }

        [Fact]
        public void CalibreLibraryBecomesBooksWithFilesCoverAndLinks()
        {
            var file = Path.Combine(folder, "metadata.db");
            // Builds a minimal Calibre-style database. Book 1 is Dune with a cover flag, one EPUB
            // file, a comment and ISBN and amazon identifiers. Book 2 carries KnownIsbn.
            Execute(file, "CREATE TABLE books (id INTEGER PRIMARY KEY, title TEXT, sort TEXT, timestamp TEXT, pubdate TEXT, series_index REAL, author_sort TEXT, "
                          + "isbn TEXT, lccn TEXT, path TEXT, flags INTEGER, uuid TEXT, has_cover INTEGER, last_modified TEXT)",
                "CREATE TABLE identifiers (id INTEGER PRIMARY KEY, book INTEGER, type TEXT, val TEXT)",
                "CREATE TABLE data (id INTEGER PRIMARY KEY, book INTEGER, format TEXT, uncompressed_size INTEGER, name TEXT)",
                "CREATE TABLE comments (id INTEGER PRIMARY KEY, book INTEGER, text TEXT)",
                "INSERT INTO books (id, title, pubdate, path, has_cover) VALUES (1, 'Dune', '1965-08-01 00:00:00+00:00', 'Frank Herbert/Dune (1)', 1), (2, 'Known', NULL, '', 0)",
                "INSERT INTO identifiers (book, type, val) VALUES (1, 'isbn', '0441013597'), (1, 'amazon', 'B00B7NPRY8'), (2, 'isbn', '" + KnownIsbn + "')",
                "INSERT INTO data (book, format, uncompressed_size, name) VALUES (1, 'EPUB', 1000, 'Dune - Frank Herbert')",
                "INSERT INTO comments (book, text) VALUES (1, 'Desert planet')");
            // Each string is table:link column:value column:value, and each gets its own link
            // table tying it to book 1. For "authors:author:name:Frank Herbert" this creates
            // authors(id, name) holding Frank Herbert and books_authors_link(id, book, author)
            // with the row (1, 1).
            foreach (var link in new[] { "authors:author:name:Frank Herbert", "publishers:publisher:name:Ace", "series:series:name:Dune", "tags:tag:name:SF", "ratings:rating:rating:8" })
            {
                var parts = link.Split(':');
                Execute(file, $"CREATE TABLE {parts[0]} (id INTEGER PRIMARY KEY, {parts[2]})", $"INSERT INTO {parts[0]} VALUES (1, '{parts[3]}')",
                    $"CREATE TABLE books_{parts[0]}_link (id INTEGER PRIMARY KEY, book INTEGER, {parts[1]} INTEGER)",
                    $"INSERT INTO books_{parts[0]}_link (book, {parts[1]}) VALUES (1, 1)");
            }
            var provider = new ImportCalibreProvider(file);

            var rows = provider.ImportBooksAsync(new CancellationTokenSource(), service).Result;
            var book = provider.ConvertAsync(new CancellationTokenSource(), service, rows.Take(1).ToList()).Result.Single();

            // The ISBN-13 is derived from the ISBN-10 identifier 0441013597: 978, then its first
            // nine digits, then check digit 3, since the weighted sum is 97. The amazon identifier
            // fills ASIN.
            Assert.Equal(new[] { false, true }, rows.Select(r => r.IsISBN13Exists));
            Assert.Equal("Dune", book.Title);
            Assert.Equal("9780441013593", book.ISBN13);
            Assert.Equal("0441013597", book.ISBN10);
            Assert.Equal("B00B7NPRY8", book.ASIN);
            // Only the date part of the pubdate is compared.
            Assert.Equal(new DateTime(1965, 8, 1), book.PublishDate?.Date);
            Assert.Equal("Frank Herbert", book.Authors.Single().Name);
            Assert.Equal("Ace", book.Publisher.Name);
            Assert.Equal("Dune", book.Series.Name);
            Assert.Equal("SF", book.Tags.Single().Name);
            Assert.Equal("Desert planet", book.Description);
            // The stored rating 8 comes back as 4, half the stored value.
            Assert.Equal((short)4, book.Rating);
            var bookFolder = Path.Combine(folder, "Frank Herbert", "Dune (1)");
            // File and cover locations join the database folder with the book's path, and for a
            // file also its name and format. cover.jpg is never written, so FrontCoverLocation
            // does not depend on the file existing.
            Assert.Equal(Path.Combine(bookFolder, "Dune - Frank Herbert.EPUB"), book.BookFiles.Single().BookLocation);
            Assert.Equal(Path.Combine(bookFolder, "cover.jpg"), book.FrontCoverLocation);
        }

        [Fact]
        public void LibraryFileBecomesBooksWithEveryAuthorPublisherSeriesAndGenre()
        {
            var file = CreateLibrary(".sdf");
            // Kevin Anderson has first and last names but no Name and is linked to Known. The
            // conversion is expected to build "Anderson, Kevin" from LastName and FirstName.
            Execute(file, "INSERT INTO Author (AuthorId, FirstName, LastName) VALUES (3, 'Kevin', 'Anderson')",
                "INSERT INTO AuthorBook SELECT 3, BookId FROM Book WHERE Title = 'Known'");
            var provider = new ImportGalrilorProvider(file);

            var rows = provider.ImportBooksAsync(new CancellationTokenSource(), service).Result;
            // Every row is converted, so books[1] is Known.
            var books = provider.ConvertAsync(new CancellationTokenSource(), service, rows).Result;

            Assert.Equal(new[] { false, true }, rows.Select(r => r.IsISBN13Exists));
            AssertDune(books[0]);
            Assert.Equal("Classic", books[0].Tags.Single().Name);
            Assert.Equal("Anderson, Kevin", books[1].Authors.Single().Name);
        }

        [Fact]
        public void GoogleLibraryXmlBecomesBooksThroughTheSitePlugin()
        {
            var file = Path.Combine(folder, "library.xml");
            // Four entries: Dune with contributors and an ISBN-10, one with no title, and two
            // titled U and V. The untitled entry yields no row, so the rows are T, U and V.
            File.WriteAllText(file, "<library><books>"
                                    + "<book><title>T</title><id>lcDune000001</id><contributor>A, B</contributor><identifier><type>ISBN</type><value>0306406152</value></identifier></book>"
                                    + "<book><id>untitled0000</id></book>"
                                    + "<book><title>U</title><id>lcEmma000001</id></book><book><title>V</title><id>lcFrank00001</id></book></books></library>");
            var provider = new ImportGoogleProvider(file, null);
            var cancel = new CancellationTokenSource();
            // Cancelled while the second book is converted: the books converted so far come back.
            provider.ProgressChanged += args => { if (args.Progress == 2) cancel.Cancel(); };

            var rows = provider.ImportBooksAsync(new CancellationTokenSource(), service).Result;
            var books = provider.ConvertAsync(cancel, service, rows).Result;

            Assert.Equal(new[] { "T", "U", "V" }, rows.Select(r => r.title));
            // The ISBN-10 0306406152 gives ISBN13 KnownIsbn, so that row is flagged as already in
            // the library. The contributor text "A, B" splits into two authors.
            Assert.Equal(new[] { KnownIsbn, "0306406152", "True" }, new[] { rows[0].ISBN13, rows[0].ISBN10, rows[0].IsISBN13Exists.ToString() });
            Assert.Equal(new[] { "A", "B" }, rows[0].BaseAuthors.Select(a => a.Name));
            // SmallImage is URL_THUMB formatted with the entry's id.
            Assert.Equal(string.Format(ImportGoogleProvider.URL_THUMB, "lcDune000001"), rows[0].SmallImage);
            // The books are titled Dune and Emma although the rows say T and U, so the converted
            // title doesn't come from the row. After the cancel, V's row is left unimported.
            Assert.Equal(new[] { "Dune", "Emma" }, books.Select(b => b.Title));
            Assert.Equal("lcEmma000001", books[1].GoogleID);
            Assert.Equal(new[] { true, true, false }, rows.Select(r => r.IsImported));
        }

        [Fact]
        public void GoogleRowIsConvertedWhenTheSiteGivesItsIdAsIdentifier()
        {
            // Replaces the container with one that also offers IdentifierSitePlugin. The row holds
            // just a title and a GoogleId.
            ApplicationController.Container = TestContainer.Create(typeof(IdentifierSitePlugin));
            var rows = new List<ImportBook> { new ImportBook { title = "T", GoogleId = "lcDune000001" } };

            var books = new ImportGoogleProvider(null, null).ConvertAsync(new CancellationTokenSource(), service, rows).Result;

            Assert.Equal("lcDune000001", books.Single().GoogleID);
            Assert.True(rows.Single().IsImported);
        }

        [Fact]
        public void OlderLibraryIsFilteredLoadedRidOfDuplicatesAndSaved()
        {
            // With no synchronization context, awaited continuations resume on thread-pool threads
            // instead of being posted to a captured context.
            SynchronizationContext.SetSynchronizationContext(null);
            // Composes null as the IQuestionService export, so anything importing it from this
            // container gets null.
            ApplicationController.Container.ComposeExportedValue<IQuestionService>(null);
            var file = CreateLibrary(".galrilor");
            var view = new FakeImportView();
            var viewModel = new GALRILORImportViewModel(view, false) { DbPath = file };

            // Only Dune has a publisher, so the filter offers Ace alone, and loading with it
            // yields Dune only.
            Assert.Equal(new[] { "Ace" }, viewModel.PublishersTable.Rows.Cast<DataRow>().Select(r => r["Value"]));
            viewModel.IsSelectPublishers = true;
            viewModel.SelectedPublisher = viewModel.PublishersTable.DefaultView[0];
            viewModel.Load.Execute(null);
            Assert.Equal(new[] { "Dune" }, viewModel.ImportBooks.Select(b => b.Title));

            viewModel.IsSelectPublishers = false;
            viewModel.Load.Execute(null);
            // A full load selects every row through the view's SelectAll.
            Assert.True(view.AllSelected);
            Assert.Equal(new[] { false, true }, viewModel.ImportBooks.Select(b => b.IsISBN13Exists));
            viewModel.ImportBooks.ForEach(viewModel.SelectedImportBooks.Add);
            var shown = viewModel.ImportBooks;
            // With both rows selected, RemoveDuplicates drops the row whose ISBN the library
            // already holds and swaps in a new ImportBooks collection. The selection then matches
            // what is left, and Save stores Dune while only one Known remains.
            viewModel.RemoveDuplicates.Execute(null);
            Assert.NotSame(shown, viewModel.ImportBooks);
            Assert.Equal(viewModel.ImportBooks, viewModel.SelectedImportBooks);
            viewModel.Save.Execute(null);

            AssertDune(service.Books.Single(b => b.Title == "Dune"));
            Assert.Single(service.Books, b => b.Title == "Known");
            Assert.Empty(viewModel.ImportBooks);

            var other = Path.Combine(folder, "other.txt");
            File.WriteAllText(other, "");
            // With an empty text file that is not a library, Load can no longer run.
            viewModel.DbPath = other;
            Assert.False(viewModel.Load.CanExecute(null));
        }

        private static void AssertDune(Book book)
        {
            Assert.Equal("Dune", book.Title);
            Assert.Equal("9780441013593", book.ISBN13);
            Assert.Equal(new[] { "Frank Herbert", "Brian Herbert" }, book.Authors.Select(a => a.Name));
            Assert.Equal("Ace", book.Publisher.Name);
            Assert.Equal("Dune Chronicles", book.Series.Name);
            Assert.Equal("SF", book.Genres.Single().Name);
        }

        /// <summary>
        /// A library file with the tables the library providers read: "Dune" (two authors, publisher, series, genre,
        /// tag) and a book whose ISBN the library already holds.
        /// </summary>
        private string CreateLibrary(string extension)
        {
            var file = Path.Combine(folder, "library" + extension);
            // The four Guid values bind to @p0 through @p3 in every statement. @p0 and @p1 are the
            // ids of Dune and Known, @p2 is the publisher and @p3 the series. The first four
            // tables share one layout built from their names, for example Publisher (PublisherId
            // GUID, Name TEXT, Image BLOB, About TEXT).
            var tables = new[] { "Publisher", "Series", "Genre", "Tag" }.Select(t => $"CREATE TABLE {t} ({t}Id GUID, Name TEXT, Image BLOB, About TEXT)");
            Execute(file, new object[] { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() }, tables.Concat(new[]
            {
                "CREATE TABLE Drive (DriveId GUID, Serial TEXT, Name TEXT, Letter TEXT, Type TEXT)",
                "CREATE TABLE Book (BookId GUID, Title TEXT, ISBN10 TEXT, ISBN13 TEXT, PublisherId GUID, SeriesId GUID, DriveIdFrontCover GUID, DriveIdBackCover GUID)",
                "CREATE TABLE Author (AuthorId INTEGER, Name TEXT, FirstName TEXT, LastName TEXT, Image BLOB, About TEXT)",
                "CREATE TABLE AuthorBook (AuthorId INTEGER, BookId GUID)",
                "CREATE TABLE GenreBook (GenreId INTEGER, BookId GUID)",
                "CREATE TABLE TagBook (TagId INTEGER, BookId GUID)",
                "INSERT INTO Book (BookId, Title, ISBN13, PublisherId, SeriesId) VALUES (@p0, 'Dune', '9780441013593', @p2, @p3), (@p1, 'Known', '" + KnownIsbn + "', NULL, NULL)",
                "INSERT INTO Publisher (PublisherId, Name) VALUES (@p2, 'Ace')",
                "INSERT INTO Series (SeriesId, Name) VALUES (@p3, 'Dune Chronicles')",
                "INSERT INTO Author (AuthorId, Name) VALUES (1, 'Frank Herbert'), (2, 'Brian Herbert')",
                "INSERT INTO AuthorBook VALUES (1, @p0), (2, @p0)",
                "INSERT INTO Genre (GenreId, Name) VALUES (1, 'SF')",
                "INSERT INTO GenreBook VALUES (1, @p0)",
                "INSERT INTO Tag (TagId, Name) VALUES (1, 'Classic')",
                "INSERT INTO TagBook VALUES (1, @p0)"
            }).ToArray());
            return file;
        }

        /// <summary>
        /// Runs the statements with no parameters.
        /// </summary>
        private static void Execute(string file, params string[] statements)
        {
            Execute(file, new object[0], statements);
        }

        private static void Execute(string file, object[] values, params string[] statements)
        {
            // Uses one connection per call. Each statement runs as its own command, with every
            // value bound by position as @p0, @p1 and so on, and connection and commands are
            // disposed on the way out.
            using (var connection = new SQLiteConnection("Data Source=" + file))
            {
                connection.Open();
                foreach (var statement in statements)
                {
                    using (var command = new SQLiteCommand(statement, connection))
                    {
                        for (var i = 0; i < values.Length; i++)
                        {
                            command.Parameters.AddWithValue("@p" + i, values[i]);
                        }
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// A google.com site whose results give the Google id as Identifier only.
        /// </summary>
        [Export(typeof(ISitePlugin))]
        public class IdentifierSitePlugin : ISitePlugin
        {
            /// <summary>
            /// Search drops earlier results and keeps one WebBook titled Found whose Identifier is
            /// the search text.
            /// </summary>
            private readonly List<WebBook> webBooks = new List<WebBook>();
            public string Name => Site;
            public string Site => "google.com";
            public string SiteName => Site;
            public string Country => string.Empty;
            public byte[] Icon => null;
            public bool IsChecked { get; set; }
            public IEnumerable<WebBook> WebBooks => webBooks;
            public void FillWebBook(WebBook webBook) { }

            public void Search(string text)
            {
                webBooks.Clear();
                webBooks.Add(new WebBook { Title = "Found", Identifier = text });
            }
        }

        [Export(typeof(IProgressView)), PartCreationPolicy(CreationPolicy.NonShared)]
        public class FakeProgressView : IProgressView
        {
            /// <summary>
            /// NonShared gives each progress dialog its own unset event. ShowDialog blocks until
            /// Close sets it, and after 10 seconds the assertion fails instead of hanging.
            /// </summary>
            private readonly ManualResetEventSlim closed = new ManualResetEventSlim();

            public object DataContext { get; set; }

            public void ShowDialog(object owner)
            {
                Assert.True(closed.Wait(10000));
            }

            public void Close()
            {
                closed.Set();
            }
        }

        /// <summary>
        /// The dialog methods do nothing, and SelectAll only records that it was called.
        /// </summary>
        private class FakeImportView : IAEMImportView
        {
            public object DataContext { get; set; }
            public bool AllSelected { get; private set; }
            public void FocusFirstControl() { }
            public void ShowDialog(object owner) { }
            public void Close() { }
            public void SelectAll() => AllSelected = true;
        }
    }
}
