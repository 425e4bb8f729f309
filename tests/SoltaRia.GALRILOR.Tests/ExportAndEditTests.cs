/*
 * Exercises the export wizard for CSV, text and XML, and the bulk edit of selected books, on a
 * small library held in the entity service. xUnit makes a new instance for each test, so each test
 * gets its own container, library, selection and temp file, and Dispose deletes that file. The
 * constructor adds Dune, Dune Messiah and Emma and selects only the first two in BookController.
 * Exports with IsAllBooks false and the bulk edit therefore touch those two and leave Emma as it
 * was. The Export helper drives one wizard pass and waits for it, and the nested fake views let
 * the view models run with no UI.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows.Input;
using System.Xml.Serialization;
using SoltaRia.GALRILOR.Applications;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Export;
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Applications.Repository;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.ViewModels;
using SoltaRia.GALRILOR.Applications.ViewModels.Export;
using SoltaRia.GALRILOR.Applications.ViewModels.Import;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.GALRILOR.Domain;
using Xunit;

namespace SoltaRia.GALRILOR.Tests
{
    public class ExportAndEditTests : IDisposable
    {
        private readonly string file = Path.GetTempFileName();
        private readonly IEntityService service;
        private readonly Book dune, messiah, other;

        public ExportAndEditTests()
        {
            // The fake pages, progress view and Messages join TestContainer's catalog through a
            // TypeCatalog, so their Export attributes supply the views and message service the
            // view models here resolve.
            ApplicationController.Container = new CompositionContainer(new AggregateCatalog(TestContainer.Create().Catalog,
                new TypeCatalog(typeof(StartPage), typeof(ProgressPage), typeof(XmlPage), typeof(TextPage), typeof(CsvPage), typeof(ProgressView), typeof(Messages))));
            service = ApplicationController.Container.GetExportedValue<IEntityService>();
            dune = AddBook("Dune", "Frank Herbert", "Ace, Inc.", 1965, "Classic");
            // Year 0 gives Dune Messiah no known year, which the text export shows as empty.
            messiah = AddBook("Dune Messiah", "Frank Herbert", "Putnam", 0, "Sequel");
            other = AddBook("Emma", "Jane Austen", "Murray", 1815, "Classic");
            // Only Dune and Dune Messiah are selected. Emma stays out, which the exports of
            // selected books and the bulk edit rely on.
            ApplicationController.Container.GetExportedValue<BookController>().SelectedBooks.Add(dune);
            ApplicationController.Container.GetExportedValue<BookController>().SelectedBooks.Add(messiah);
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        /// <summary>
        /// BookManager turns the names into author, publisher and tag entries on the book, and the
        /// book then goes into the repository that the exports read.
        /// </summary>
        private Book AddBook(string title, string author, string publisher, int year, string tag)
        {
            var manager = new BookManager(title);
            manager.AddAuthorByName(author);
            manager.SetPublisherByName(publisher);
            manager.AddTagByName(tag);
            manager.SetYear(year);
            manager.SetLanguage("en");
            service.BooksRepository.Add(manager.Book);
            return manager.Book;
        }

        /// <summary>
        /// One wizard pass: the format command picks the page, choose fills in its options, and
        /// Next starts the export. The SpinWait returns once IsBusy is false and fails after 10
        /// seconds, so a stalled export can't hang the run.
        /// </summary>
        private ExportViewModel Export(bool allBooks, Func<ExportViewModel, ICommand> format, Action<ExportViewModel> choose)
        {
            var vm = new ExportViewModel(new Window(), service, ApplicationController.Container.GetExportedValue<IUserSettingsService>()) { IsAllBooks = allBooks };
            format(vm).Execute(null);
            choose(vm);
            vm.Next.Execute();
            Assert.True(SpinWait.SpinUntil(() => !vm.IsBusy, 10000));
            return vm;
        }

        [Fact]
        public void SelectedBooksExportToCsvInTheChosenColumnOrderAndImportBack()
        {
            var manager = new BookManager(dune);
            manager.AddGenres(new[] { "SF", "Classic" });
            manager.AddTagByName("Desert");
            manager.AddBookFile(BookManager.CreateBookFile("/b/dune.epub"));
            manager.AddBookFile(BookManager.CreateBookFile("/b/dune.pdf"));
            var columns = new[] { "Publisher", "title", "Genres", "Tags", "path" };
            // The column names are the template's BindingPath values, mixed case included. The
            // chosen columns are passed in this order and moved with SetLeft. The header that
            // comes out starts Publisher,Title, so its order follows the selection while its text
            // is not the binding path.
            Export(false, vm => vm.ExportCvs, vm =>
            {
                vm.CsvFile = file;
                vm.SelectionRightChangedCommand.Execute(columns.Select(p => vm.CsvTemplate.Single(c => c.BindingPath == p)).ToArray());
                vm.SetLeft.Execute(null);
            });

            Assert.StartsWith("Publisher,Title,", File.ReadAllText(file));
            // Records end in \r. Dune Messiah is written last and has no genres or files, so those
            // fields are empty.
            Assert.EndsWith("\rPutnam,Dune Messiah,,Sequel,\r", File.ReadAllText(file));
            var provider = new ImportCsvProvider(file);
            // Reading the file back with each binding path as its own header must keep Dune's
            // multi-valued genres, tags and files intact.
            var rows = provider.ImportBooksAsync(new CancellationTokenSource(), service, new Collection<CsvColumn>(columns.Select(c => new CsvColumn(c, c)).ToList())).Result;
            var book = provider.ConvertAsync(new CancellationTokenSource(), service, rows.Take(1).ToList()).Result.Single();
            Assert.Equal("Dune", book.Title);
            Assert.Equal(new[] { "SF", "Classic" }, book.Genres.Select(g => g.Name));
            Assert.Equal(new[] { "Classic", "Desert" }, book.Tags.Select(t => t.Name));
            Assert.Equal(new[] { "/b/dune.epub", "/b/dune.pdf" }, book.BookFiles.Select(f => f.BookLocation));
        }

        [Fact]
        public void LibraryExportsToTheTextTemplateWithAnUnknownYearLeftEmpty()
        {
            var vm = Export(true, m => m.ExportText, m =>
            {
                m.TextFile = file;
                m.SelectedTemplate = "<Number>. <Title> (<Year>) <Lang>";
            });

            // <Number> counts from 1, and the unknown year of Dune Messiah leaves the brackets
            // empty.
            Assert.Equal(new[] { "1. Dune (1965) en", "2. Dune Messiah () en", "3. Emma (1815) en" }, File.ReadAllLines(file));
            Assert.Equal(3, vm.Progress);

            // Going Back and running Next again must rewrite the same three lines and report
            // progress 3 again, rather than append to the file or add to the count.
            vm.Back.Execute();
            vm.Next.Execute();
            Assert.True(SpinWait.SpinUntil(() => !vm.IsBusy, 10000));
            Assert.Equal(new[] { "1. Dune (1965) en", "2. Dune Messiah () en", "3. Emma (1815) en" }, File.ReadAllLines(file));
            Assert.Equal(3, vm.Progress);
        }

        [Fact]
        public void SelectedBooksExportToXmlThatReadsBack()
        {
            // XmlFolder takes a full file path here, and the export writes to that file.
            Export(false, vm => vm.ExportXml, vm => vm.XmlFolder = file);

            XMLListBooks books;
            using (var reader = File.OpenText(file))
            {
                books = (XMLListBooks)new XmlSerializer(typeof(XMLListBooks)).Deserialize(reader);
            }
            Assert.Equal(new[] { "Dune", "Dune Messiah" }, books.Select(b => b.Title));
            Assert.Equal("Frank Herbert", books[0].Authors.Single());
            Assert.Equal("Classic", books[0].Tags.Single());
            Assert.Equal("Ace, Inc.", books[0].Publisher);
            // Book_Id holds the book's BookId in its string form.
            Assert.Equal(dune.BookId.ToString(), books[0].Book_Id);
        }

        [Fact]
        public void XmlExportThatCannotSerializeABookShowsTheError()
        {
            // A subtitle cut at its limit inside an emoji keeps half of it, which XML can't hold.
            dune.SubTitle = (new string('a', 199) + "\U0001F4D6").ValidateString(200);

            Export(false, vm => vm.ExportXml, vm => vm.XmlFolder = file);

            // One book can't be serialized, so exactly one message reaches ShowError, where the
            // Messages export collects it.
            Assert.Single(((Messages)ApplicationController.Container.GetExportedValue<IMessageService>()).Errors);
        }

        [Theory]
        [InlineData(null)]
        [InlineData(true)]
        [InlineData(false)]
        public void SelectedBooksGetThePublisherLanguageAndTags(bool? keepTags)
        {
            var publisher = service.PublisherRepository.Add("Gollancz");
            // A null keepTags leaves IsSetTags off, so the tags stay as they are. True adds the
            // chosen tag and false replaces the existing ones. The expected tags for Dune below
            // follow these three cases.
            var vm = new EditBooksParametersViewModel(new Window())
            {
                IsSetPublisher = true, SelectedPublisher = publisher, IsSetLanguage = true, Language = "de",
                IsSetTags = keepTags.HasValue, IsAddTags = keepTags == true
            };
            vm.SelectedTags.Add(service.TagsRepository.Add("Desert"));

            // SetMethod applies the checked settings to the selected books only, so Emma must keep
            // its publisher, language and tag.
            vm.SetMethod();

            foreach (var book in new[] { dune, messiah })
            {
                Assert.Same(publisher, book.Publisher);
                Assert.Equal("de", book.Language);
            }
            Assert.Equal(keepTags == null ? new[] { "Classic" } : keepTags == true ? new[] { "Classic", "Desert" } : new[] { "Desert" },
                dune.Tags.Select(t => t.Name));
            Assert.Equal("Murray", other.Publisher.Name);
            Assert.Equal("en", other.Language);
            Assert.Equal("Classic", other.Tags.Single().Name);
        }

        /// <summary>
        /// Minimal IView that holds the DataContext a view model assigns to it.
        /// </summary>
        public class Page : IView
        {
            public object DataContext { get; set; }
        }

        [Export(typeof(IExportStartView))]
        public class StartPage : Page, IExportStartView
        {
        }

        [Export(typeof(IScanProgressView))]
        public class ProgressPage : Page, IScanProgressView
        {
        }

        [Export(typeof(IExportXmlView))]
        public class XmlPage : Page, IExportXmlView
        {
        }

        [Export(typeof(IExportTextView))]
        public class TextPage : Page, IExportTextView
        {
        }

        [Export(typeof(IExportCvsView))]
        public class CsvPage : Page, IExportCvsView
        {
        }

        /// <summary>
        /// Stands in as both export window and edit-parameters view. ShowDialog returns at once,
        /// and Close just raises Closing.
        /// </summary>
        public class Window : Page, IExportWindow, IEditBooksParametersView
        {
            public event CancelEventHandler Closing;

            public void ShowDialog(object owner)
            {
            }

            public void Close()
            {
                Closing?.Invoke(this, new CancelEventArgs());
            }

            public void FocusFirstControl()
            {
            }
        }

        [Export(typeof(IMessageService))]
        public class Messages : IMessageService
        {
            /// <summary>
            /// A ConcurrentBag lets ShowError add messages from whichever thread runs the export
            /// while the test reads the bag.
            /// </summary>
            public ConcurrentBag<string> Errors { get; } = new ConcurrentBag<string>();

            public void ShowError(string message) => Errors.Add(message);
        }

        /// <summary>
        /// Shown until the progress view model closes it once its work is done.
        /// </summary>
        [Export(typeof(IProgressView)), PartCreationPolicy(CreationPolicy.NonShared)]
        public class ProgressView : Page, IProgressView
        {
            /// <summary>
            /// NonShared gives every resolved progress view its own unset event. ShowDialog blocks
            /// until Close sets it, and after 10 seconds the assertion fails instead of hanging.
            /// </summary>
            private readonly ManualResetEventSlim closed = new ManualResetEventSlim();

            public void ShowDialog(object owner)
            {
                Assert.True(closed.Wait(10000));
            }

            public void Close()
            {
                closed.Set();
            }
        }
    }
}
