/*
 * Tests the conversion of scanned and web-found book data into library books. Each test first puts
 * a fresh TestContainer in the static ApplicationController.Container, so the entity service and
 * settings it resolves start empty and one test's settings don't reach another. The scan tests run
 * BookConverter over a single TXTBook. The web test runs WebBookConverter under different transfer
 * settings and checks each field of one book.
 */
using System;
using System.IO;
using System.Linq;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Applications;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.FileTypes;
using SoltaRia.GALRILOR.Applications.RTF;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Domain;
using Xunit;

namespace SoltaRia.GALRILOR.Tests
{
    public class ConverterTests
    {
        [Fact]
        public void ScanBookBecomesOneBookLinkedToTheLibrary()
        {
            ApplicationController.Container = TestContainer.Create();
            var service = ApplicationController.Container.GetExportedValue<IEntityService>();
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var file = Path.Combine(folder, "dune.txt");
            // The text holds a hyphenated ISBN-10 for ExtractISBNFileContentMethod to find. It
            // comes back as ISBN13 9780306406157: 978, then its first nine digits, then a new
            // check digit 7, because the 1-3 weighted sum of those twelve digits is 93.
            File.WriteAllText(file, "Dune. ISBN 0-306-40615-2");
            try
            {
                // Building and converting a new scan twice lets the second book be compared with
                // the first, so anything the two share must come from the library and not from the
                // scan.
                Func<Book> convert = () =>
                {
                    var scan = new TXTBook(null, file, new FileInfo(file).Length) { Title = "Dune", Publisher = "Ace", Series = "Dune Chronicles", Edition = "2" };
                    scan.Authors.Add(new BaseAuthorInfo("Frank Herbert"));
                    scan.Authors.Add(new BaseAuthorInfo("Brian Herbert"));
                    scan.ExtractISBNFileContentMethod();
                    return new BookConverter<ScanBook>(new ScanBook[] { scan }).ConvertToBook().Single();
                };
                var first = convert();
                var second = convert();

                Assert.Equal("Dune", first.Title);
                Assert.Equal("9780306406157", first.ISBN13);
                Assert.Equal("2", first.Edition);
                Assert.Equal(new[] { "Frank Herbert", "Brian Herbert" }, first.Authors.Select(a => a.Name));
                Assert.Equal(first.Authors, second.Authors);
                // Two authors in the service after two conversions, plus Same on publisher, series
                // and drive, show that the second run reuses the library's existing entities
                // instead of adding copies.
                Assert.Equal(2, service.Authors.Count);
                Assert.Same(service.Publishers.Single(), first.Publisher);
                Assert.Same(first.Publisher, second.Publisher);
                Assert.Same(service.Seriess.Single(), second.Series);
                Assert.Same(first.Series, second.Series);
                Assert.Equal(file, first.BookFiles.Single().BookLocation);
                Assert.Same(service.DrivesRepository.SyncItems.Single(), first.BookFiles.Single().Drive);
                Assert.Same(first.BookFiles.Single().Drive, second.BookFiles.Single().Drive);
                Assert.NotNull(first.DateAdd);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ScanBookTitleSplitsAfterTheFirstPartAndItsCoverStaysWhenTheCoverFolderFails()
        {
            ApplicationController.Container = TestContainer.Create();
            var settings = ApplicationController.Container.GetExportedValue<IUserSettingsService>();
            settings.IsSplitTitle = true;
            // The cover folder is a Guid-named temp path that is never created. The cover file
            // must survive and stay the book's front cover.
            settings.CoverFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var cover = Path.GetTempFileName();
            try
            {
                // With IsSplitTitle on, "Dune : Book One" splits at the colon into a trimmed title
                // and subtitle.
                var scan = new TXTBook(null, "/b/dune.txt", 1) { Title = "Dune : Book One", LargeImage = cover };
                var book = new BookConverter<ScanBook>(new ScanBook[] { scan }).ConvertToBook().Single();

                Assert.Equal("Dune", book.Title);
                Assert.Equal("Book One", book.SubTitle);
                Assert.True(File.Exists(cover));
                Assert.Equal(cover, book.FrontCoverLocation);
            }
            finally
            {
                File.Delete(cover);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WebBookFillsEmptyFieldsOrReplacesThemAndSkipsFieldsNotTransferred(bool missingOnly)
        {
            ApplicationController.Container = TestContainer.Create();
            var settings = ApplicationController.Container.GetExportedValue<IUserSettingsService>();
            // With IsUpdateMissingData on, only empty fields are filled, so the title stays "Old
            // title". Pages and Description start empty and are set in both cases.
            settings.IsUpdateMissingData = missingOnly;
            settings.IsTitleTransfer = settings.IsPagesTransfer = settings.IsDescriptionTransfer = true;
            settings.IsFormatTransfer = false;
            var book = new Book { Title = "Old title", Format = "Paperback" };
            var web = new WebBook { Title = "Dune", NumberOfPagesString = "412 pages", Description = "<p>A desert planet</p>", Format = "Hardcover" };

            new WebBookConverter().Convert(web, book);

            Assert.Equal(missingOnly ? "Old title" : "Dune", book.Title);
            Assert.Equal(412, book.Pages);
            // The HTML description is stored in a form RtfConverter.ConvertRTFtoText reads back,
            // and the text that comes out has lost the <p> tags.
            Assert.Equal("A desert planet", RtfConverter.ConvertRTFtoText(book.Description));
            // IsFormatTransfer is off, so Format stays Paperback in both cases.
            Assert.Equal("Paperback", book.Format);
        }
    }
}
