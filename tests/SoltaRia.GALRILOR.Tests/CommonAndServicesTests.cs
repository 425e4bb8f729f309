using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SQLite;
using System.Data.SqlServerCe;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Applications;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Repository;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Domain;
using SoltaRia.GALRILOR.Resources;
using Xunit;
using ISBN = SoltaRia.Common.ISBN;

namespace SoltaRia.GALRILOR.Tests
{
    public class CommonAndServicesTests
    {
        /// <summary>
        /// Matching ignores case and surrounding spaces, so " science FICTION " returns the tag
        /// created for "Science fiction" and adds no second one. A blank name gives null.
        /// </summary>
        [Fact]
        public void GetByNameOrCreateReturnsTheExistingItemAndCreatesOnce()
        {
            var service = new EntityService();

            var first = service.TagsRepository.GetByNameOrCreate("Science fiction");
            var second = service.TagsRepository.GetByNameOrCreate(" science FICTION ");

            Assert.Same(first, second);
            Assert.Single(service.Tags);
            Assert.Null(service.TagsRepository.GetByNameOrCreate("  "));
        }

        /// <summary>
        /// The third book has no ISBN-13 and must not match. An ISBN that no book holds gives an
        /// empty result, not null.
        /// </summary>
        [Fact]
        public void FindBooksByIsbn13ReturnsOnlyBooksWithThatIsbn()
        {
            var service = new EntityService();
            var dune = new Book { Title = "Dune", ISBN13 = "9780441013593" };
            service.BooksRepository.AddRange(new[] { dune, new Book { Title = "Other", ISBN13 = "9780306406157" }, new Book() });

            Assert.Equal(new[] { dune }, service.BooksRepository.FindBooksByIsbn13("9780441013593"));
            Assert.Empty(service.BooksRepository.FindBooksByIsbn13("9780000000002"));
        }

        /// <summary>
        /// While notifications are suspended, the three adds raise no CollectionChanged. Resuming
        /// raises exactly one event, and SyncBooks already holds all three books.
        /// </summary>
        [Fact]
        public void AddRangeWhileSuspendedNotifiesOnceOnResume()
        {
            var service = new EntityService();
            var changes = 0;
            service.Books.CollectionChanged += (s, e) => changes++;

            service.SuspendNotifications();
            service.BooksRepository.AddRange(new[] { new Book(), new Book(), new Book() });
            Assert.Equal(0, changes);
            service.ResumeNotifications();

            Assert.Equal(1, changes);
            Assert.Equal(3, service.SyncBooks.Count());
        }

        /// <summary>
        /// The context is installed before the collection is created, so the collection captures
        /// it. The worker thread's Add then posts the event instead of raising it on the pool
        /// thread. That is why raisedOn stays empty until this thread drains the queue.
        /// </summary>
        [Fact]
        public void WorkerChangesToAContinuousCollectionAreRaisedOnTheCreatingThreadsContext()
        {
            var context = new QueueContext();
            SynchronizationContext.SetSynchronizationContext(context);
            var books = new ContinuousCollection<string>();
            var raisedOn = new List<int>();
            books.CollectionChanged += (s, e) => raisedOn.Add(Thread.CurrentThread.ManagedThreadId);

            Task.Run(() => books.Add("Dune")).Wait();
            Assert.Empty(raisedOn);
            while (context.Posted.TryDequeue(out var raise))
            {
                raise();
            }

            Assert.Equal(new[] { Thread.CurrentThread.ManagedThreadId }, raisedOn);
            SynchronizationContext.SetSynchronizationContext(null);
        }

        /// <summary>
        /// Only Post is overridden, so posted callbacks wait in the queue until the test runs them.
        /// Send keeps the base behaviour and runs the callback at once on the calling thread.
        /// </summary>
        private class QueueContext : SynchronizationContext
        {
            public ConcurrentQueue<Action> Posted { get; } = new ConcurrentQueue<Action>();

            public override void Post(SendOrPostCallback callback, object state) => Posted.Enqueue(() => callback(state));
        }

        /// <summary>
        /// Save must succeed first, so that the rollback has a saved state to return to. The
        /// rollback drops both unsaved books and the author created by GetByNameOrCreate, but keeps
        /// the saved book.
        /// </summary>
        [Fact]
        public void RollBackDropsWhatWasAddedSinceTheLastSave()
        {
            var service = new EntityService();
            var saved = new Book { Title = "Saved" };
            service.BooksRepository.Add(saved);
            Assert.True(service.Save());

            service.BooksRepository.AddRange(new[] { new Book(), new Book() });
            service.AuthorsRepository.GetByNameOrCreate("Herbert");
            service.RollBackDatabase();

            Assert.Equal(new[] { saved }, service.Books.ToArray());
            Assert.Empty(service.Authors);
        }

        /// <summary>
        /// BookManager finds the entity service through the static container, so the container has
        /// to be set before any manager is built. The test reads the service from that same
        /// container. Expected values: "Herbert, Frank" and "herbert, frank" give one author, "SF",
        /// "Classic" and "sf" give two genres, and "Ace" and "ACE" give one publisher object.
        /// SplitTitle(":") turns "Dune: Book One" into the title "Dune" and the subtitle "Book
        /// One".
        /// </summary>
        [Fact]
        public void BookManagerLinksLibraryEntitiesByName()
        {
            ApplicationController.Container = new CompositionContainer(new TypeCatalog(typeof(EntityService), typeof(UserSettingsService)));
            var service = ApplicationController.Container.GetExportedValue<EntityService>();

            var first = new BookManager("Dune: Book One");
            first.AddAuthorByName("Herbert, Frank");
            first.AddGenres(new[] { "SF", "Classic" });
            first.SetPublisherByName("Ace");
            first.SplitTitle(":");
            var second = new BookManager("Dune Messiah");
            second.AddAuthors(new[] { new BaseAuthor("herbert, frank") });
            second.AddGenres(new[] { "sf" });
            second.SetPublisherByName("ACE");
            service.BooksRepository.AddRange(new[] { first.Book, second.Book });

            Assert.Equal("Dune", first.Book.Title);
            Assert.Equal("Book One", first.Book.SubTitle);
            Assert.Single(service.Authors);
            Assert.Equal(2, service.Genres.Count);
            Assert.Same(first.Book.Publisher, second.Book.Publisher);
            Assert.Equal(2, DataBaseController.CountGenreBooks(service.GenresRepository.GetByName("SF")));
        }

        /// <summary>
        /// A fresh file gives the defaults: a batch size of 100 and ".epub" among the checked
        /// extensions. A second service on the same file must read back what Save wrote. Reset
        /// restores the defaults, including the Jpeg cover format.
        /// </summary>
        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            try
            {
                var settings = new UserSettingsService(file);
                Assert.Equal(100, settings.BatchSizeSave);
                Assert.Contains(".epub", settings.ExtensionChecked.Cast<string>());
                settings.BatchSizeSave = 25;
                settings.SplitChar = "|";
                settings.ExtensionChecked = new StringCollection { ".pdf" };
                settings.CoverFormat = System.Drawing.Imaging.ImageFormat.Png;
                settings.Save();

                var read = new UserSettingsService(file);
                Assert.Equal(25, read.BatchSizeSave);
                Assert.Equal("|", read.SplitChar);
                Assert.Equal(new[] { ".pdf" }, read.ExtensionChecked.Cast<string>());
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Png, read.CoverFormat);

                read.Reset();
                Assert.Equal(100, read.BatchSizeSave);
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, read.CoverFormat);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TableExistsAndHasColumnReadTheLibraryFile()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdf");
            try
            {
                using (var sqlite = new SQLiteConnection("Data Source=" + file))
                {
                    sqlite.Open();
                    new SQLiteCommand("CREATE TABLE BookFull (BookId TEXT, Thumb BLOB)", sqlite).ExecuteNonQuery();
                }
                var connection = new SqlCeConnection { ConnectionString = "Data Source=" + file + ";Max Database Size=2000" };
                connection.Open();

                Assert.True(DataBaseController.TableExists(connection, "BookFull"));
                // The quoted name has to be treated as a value, not as SQL. If it were spliced
                // into the query, the OR clause would match and TableExists would report true.
                Assert.False(DataBaseController.TableExists(connection, "Book' OR '1'='1"));
                using (var reader = new SqlCeCommand("SELECT * FROM BookFull", connection).ExecuteReader())
                {
                    // The column is Thumb, so this also checks that HasColumn ignores case.
                    Assert.True(reader.HasColumn("thumb"));
                    Assert.False(reader.HasColumn("TOC"));
                }
                connection.Close();
            }
            finally
            {
                // Clearing the pools before the delete ensures no pooled connection still holds
                // the file open.
                SQLiteConnection.ClearAllPools();
                File.Delete(file);
            }
        }

        /// <summary>
        /// "ISBN 0-306-40615-2" becomes 9780306406157 only when ISBN-10 conversion is on. A
        /// hyphenated ISBN-13 is found even with conversion off. In "9780306406158 0306406152" the
        /// first number fails its check digit, because 978030640615 sums to 93 with 1,3 weights and
        /// so needs 7, and the valid ISBN-10 after it gives the result. Too short a number, or
        /// null, gives an empty string.
        /// </summary>
        [Theory]
        [InlineData("ISBN 0-306-40615-2", true, "9780306406157")]
        [InlineData("ISBN 0-306-40615-2", false, "")]
        [InlineData("see 978-0-306-40615-7, page 12", false, "9780306406157")]
        [InlineData("080442957X.pdf", true, "9780804429573")]
        [InlineData("9780306406158 0306406152", true, "9780306406157")]
        [InlineData("no isbn 12345", true, "")]
        [InlineData(null, true, "")]
        public void Isbn13IsFoundInText(string text, bool convertIsbn10, string expected)
        {
            Assert.Equal(expected, ISBN.GetISBN13fromText(text, convertIsbn10));
        }

        /// <summary>
        /// Worked checks: 0306406152 weighs 10 down to 2, summing to 130, and 130 mod 11 = 9 gives
        /// the check digit 11 − 9 = 2, so 0306406153 fails. For 080442957X the sum is 199, 199 mod
        /// 11 = 1, and 11 − 1 = 10 is written as X. A 979 prefix has no ISBN-10 form, so it gives
        /// an empty string.
        /// </summary>
        [Fact]
        public void IsbnConversionsKeepTheCheckDigitsRight()
        {
            Assert.Equal("0306406152", ISBN.ConvertISBN13ToISBN10("9780306406157"));
            Assert.Equal("080442957X", ISBN.ConvertISBN13ToISBN10("9780804429573"));
            Assert.Equal("9780306406157", ISBN.ConvertISBN10ToISBN13("0306406152"));
            Assert.Equal(string.Empty, ISBN.ConvertISBN13ToISBN10("9791234567896"));
            Assert.Equal(string.Empty, ISBN.ConvertISBN13ToISBN10(string.Empty));
            Assert.False(ISBN.CheckISBN10("0306406153"));
            Assert.False(ISBN.CheckISBN13("9780306406158"));
        }

        /// <summary>
        /// The attribute's Description must equal the resource string and not be empty, so a
        /// resource key that resolves to nothing fails the test.
        /// </summary>
        [Fact]
        public void LocalizableDescriptionReadsTheResource()
        {
            var field = typeof(NodeType).GetField(nameof(NodeType.WithoutGenre));
            var attribute = field.GetCustomAttribute<LocalizableDescriptionAttribute>();

            Assert.Equal(Strings.Querieswithoutgenre, attribute.Description);
            Assert.False(string.IsNullOrEmpty(attribute.Description));
        }
    }
}
