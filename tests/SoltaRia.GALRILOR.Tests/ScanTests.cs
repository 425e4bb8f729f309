/*
 * Drives the scan and ISBN-lookup code end to end over real files written into a fresh temporary
 * folder. Each test builds a new composition container through TestContainer and assigns it to
 * ApplicationController.Container, which the code under test resolves its services from, so the
 * container is set before any view model or service is taken from it. The scan test writes files,
 * runs each ScanBookViewModel through init, scan and default parameters, groups and converts the
 * rows, and saves through BookController. The other tests check the wizard's save command, the
 * reader type chosen per extension, the ISBN taken from a file name, and the retrieve-ISBN dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using SoltaRia.GALRILOR.Applications;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.FileTypes;
using SoltaRia.GALRILOR.Applications.Repository;
using SoltaRia.GALRILOR.Applications.Scan.FileTypes.Audio;
using SoltaRia.GALRILOR.Applications.Scan.FileTypes.DJVU;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.ViewModels;
using SoltaRia.GALRILOR.Applications.ViewModels.ScanView;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.GALRILOR.Domain;
using Xunit;

namespace SoltaRia.GALRILOR.Tests
{
    /// <summary>
    /// The scan wizard and the ISBN lookup. ScanRootViewModel is built over the WPF data stand-in for its
    /// selection; its per-file scan and its save are run here through the classes it calls.
    /// </summary>
    public class ScanTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own unique empty folder
        /// under the temp path, created as the field is initialised.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            // The recursive delete removes everything Write put there; xUnit disposes each
            // instance, so this runs after every test.
            Directory.Delete(folder, true);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ScannedFilesBecomeBooksGroupedByIsbnAndStoredOnesAreSkippedPerTheSettings(bool skipBooks)
        {
            // The container is replaced before anything is resolved from it.
            ApplicationController.Container = TestContainer.Create();
            var service = ApplicationController.Container.GetExportedValue<IEntityService>();
            var settings = ApplicationController.Container.GetExportedValue<IUserSettingsService>();
            // Thumbnail and cover extraction are off. Grouping is on, so scanned rows sharing an
            // ISBN are expected to become one book, as the Dune asserts below check. SkipBooks is
            // the case under test.
            settings.ExtractThumb = settings.ExtractCover = false;
            settings.IsGroupScanBooks = true;
            settings.SkipBooks = skipBooks;
            // The FictionBook file carries the ISBN-13 in its publish-info plus the author's first
            // and last name. The text file below gives the ISBN-10 form, and both files must end
            // up on the same Dune book.
            var fb2 = Write("dune.fb2", "<FictionBook xmlns=\"http://www.gribuser.ru/xml/fictionbook/2.0\"><description><title-info>" +
                "<author><first-name>Frank</first-name><last-name>Herbert</last-name></author><book-title>Dune</book-title></title-info>" +
                "<publish-info><isbn>9780306406157</isbn></publish-info></description></FictionBook>");
            var txt = Write("dune.txt", "Dune\nISBN 0-306-40615-2");
            // This book is already in the repository with its own file, stored.txt. Sorted by
            // path, the scanned files are dune.fb2, dune.txt and stored.txt, so the third row is
            // the only one whose path and ISBN-13 already exist.
            var stored = new Book { Title = "Stored", ISBN13 = "9780441013593" };
            new BookManager(stored).AddBookFile(BookManager.CreateBookFile(Write("stored.txt", "ISBN 978-0-441-01359-3")));
            service.BooksRepository.Add(stored);

            // Ordering by path fixes the row order the asserts rely on. Each row is built with a
            // null argument, then goes through init, scan and default parameters in that order.
            var scanned = Directory.GetFiles(folder).OrderBy(f => f).Select(f =>
            {
                var book = new ScanBookViewModel(null);
                book.InitScanViewModel(f, new FileInfo(f).Length);
                book.Scan();
                book.SetDefaultParametres();
                return book;
            }).ToList();
            var converted = new List<ScanBookViewModel>();
            var added = new List<Book>();
            var converter = new ScanBookViewModelConverter();
            // The handler records every reported row but collects only non-null books. Those are
            // added to the repository after conversion, in one AddRange.
            converter.BookConverted += (scanBook, book) =>
            {
                converted.Add(scanBook);
                if (book != null) added.Add(book);
            };
            // The second argument is null and the token never cancels, so the whole list is
            // grouped and converted in this one call.
            converter.GroupAndConvertScanBooks(scanned, null, CancellationToken.None);
            service.BooksRepository.AddRange(added);

            // These are the flags per sorted row: only stored.txt matches an existing file path
            // and an existing ISBN-13.
            Assert.Equal(new[] { false, false, true }, scanned.Select(b => b.IsFullPathExist));
            Assert.Equal(new[] { false, false, true }, scanned.Select(b => b.IsISBN13Exist));
            Assert.Equal(scanned, converted);
            // Save must report success. With SkipBooks the stored book's row adds nothing, leaving
            // 2 books (Stored and Dune); without it that row becomes a third book.
            Assert.True(BookController.Save());
            Assert.Equal(skipBooks ? 2 : 3, service.Books.Count);
            var dune = service.Books.Single(b => b.Title == "Dune");
            Assert.Equal("9780306406157", dune.ISBN13);
            Assert.Equal("Frank Herbert", dune.Authors.Single().Name);
            // Both files sit on the single grouped Dune book, fb2 first as in the scan order.
            Assert.Equal(new[] { fb2, txt }, dune.BookFiles.Select(f => f.BookLocation));
        }

        [Fact]
        public void SaveSelectedIsOffOnceTheRowsAreDeselected()
        {
            // FakeScanWindow answers for every scan-wizard view interface it exports.
            // IQuestionService is composed as null.
            ApplicationController.Container = TestContainer.Create(typeof(FakeScanWindow));
            ApplicationController.Container.ComposeExportedValue<IQuestionService>(null);
            var scan = ApplicationController.Container.GetExportedValue<ScanRootViewModel>();
            var book = new ScanBookViewModel(null);
            scan.ScanBooks.Add(book);
            // One row is selected and then an empty selection is sent; the save-selected command
            // must end up disabled.
            scan.SelectionChangedCommand.Execute(new[] { book });

            scan.SelectionChangedCommand.Execute(new ScanBookViewModel[0]);

            Assert.False(scan.SaveSelected.CanExecute(null));
        }

        [Theory]
        [InlineData("a.EPUB", typeof(EPUBBook))]
        [InlineData("a.fb2", typeof(FB2Book))]
        [InlineData("a.pdf", typeof(PDFBook))]
        [InlineData("a.djvu", typeof(DJVUBook))]
        [InlineData("a.mp3", typeof(Mp3Book))]
        [InlineData("a.txt", typeof(TXTBook))]
        public void CreateScanBookPicksTheReaderByExtension(string file, Type reader)
        {
            ApplicationController.Container = TestContainer.Create();
            // CreateScanBook gets null for its three leading arguments and size 0. The a.EPUB case
            // shows the extension match ignores case.
            Assert.IsType(reader, ScanListViewModel.CreateScanBook(null, null, null, file, 0));
        }

        [Fact]
        public void AFileWithoutAReaderKeepsTheIsbnOfItsName()
        {
            ApplicationController.Container = TestContainer.Create();
            var settings = ApplicationController.Container.GetExportedValue<IUserSettingsService>();
            // A .doc file gets a plain ScanBook. ParseBook takes the ISBN-10 from the name, and
            // the test expects its ISBN-13 form 9780306406157 in SelectedISBN13.
            var book = (ScanBook)ScanListViewModel.CreateScanBook(null, null, null, "Dune 0-306-40615-2.doc", 0);

            ScanListViewModel.ParseBook(settings, book);

            Assert.Equal("9780306406157", book.SelectedISBN13);
        }

        [Fact]
        public void RetrieveIsbnFillsTheBookIsbnFromItsFile()
        {
            // The catalog holding FakeProgressView comes first, and the test container serves as
            // export provider for everything else.
            var container = new CompositionContainer(new TypeCatalog(typeof(FakeProgressView)), TestContainer.Create());
            ApplicationController.Container = container;
            var service = container.GetExportedValue<IEntityService>();
            var book = new Book { Title = "Dune" };
            new BookManager(book).AddBookFile(BookManager.CreateBookFile(Write("dune.txt", "Dune\nISBN 0-306-40615-2")));
            var viewModel = new RetrieveISBNViewModel(container, new FakeRetrieveISBNView(), container.GetExportedValue<IUserSettingsService>(), service, new[] { book });

            // The books are loaded before Scan runs. The asserts expect the ISBN read from
            // dune.txt in ISBN13 and the title left unchanged.
            viewModel.LoadBooks();
            viewModel.Scan.Execute(null);

            Assert.Equal("9780306406157", book.ISBN13);
            Assert.Equal("Dune", book.Title);
        }

        private string Write(string name, string content)
        {
            // Returns the full path, which the asserts compare with BookLocation.
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        [Export(typeof(IProgressView)), PartCreationPolicy(CreationPolicy.NonShared)]
        public class FakeProgressView : IProgressView
        {
            /// <summary>
            /// ShowDialog blocks on this event until Close sets it. A caller that shows the view
            /// therefore returns only after something closes it, and the test fails if that takes
            /// over 30 seconds.
            /// </summary>
            private readonly ManualResetEventSlim closed = new ManualResetEventSlim();

            public object DataContext { get; set; }

            public void ShowDialog(object owner)
            {
                Assert.True(closed.Wait(TimeSpan.FromSeconds(30)));
            }

            public void Close()
            {
                closed.Set();
            }
        }

        /// <summary>
        /// One NonShared fake exports six scan-wizard view interfaces. It reuses the no-op members
        /// of FakeRetrieveISBNView and adds an empty Closing event and SelectAll.
        /// </summary>
        [Export(typeof(IScanRootWindow)), Export(typeof(ISelectFolderView)), Export(typeof(ISelectExtensionsView)), Export(typeof(IScanSettingsView))]
        [Export(typeof(IScanProgressView)), Export(typeof(IScanResultView)), PartCreationPolicy(CreationPolicy.NonShared)]
        public class FakeScanWindow : FakeRetrieveISBNView, IScanRootWindow, ISelectFolderView, ISelectExtensionsView, IScanSettingsView, IScanProgressView, IScanResultView
        {
            public event System.ComponentModel.CancelEventHandler Closing { add { } remove { } }
            public void SelectAll() { }
        }

        /// <summary>
        /// A no-op view: ShowDialog returns at once, and DataContext only stores what the view
        /// model sets.
        /// </summary>
        public class FakeRetrieveISBNView : IRetrieveISBNView
        {
            public object DataContext { get; set; }
            public void FocusFirstControl() { }
            public void ShowDialog(object owner) { }
            public void Close() { }
            public void BeginInitManual() { }
            public void EndInitManual() { }
        }
    }
}
