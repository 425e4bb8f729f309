/*
 * Tests Book and BookFile rules that need no conversion: validation messages through
 * IDataErrorInfo, ISBN check digits, readable file sizes, drive-relative paths and per-entity book
 * counts. Only the last test needs the container, because its BooksCount values follow the books
 * added to the entity service's repository.
 */
using System;
using System.ComponentModel;
using System.IO;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Domain;
using SoltaRia.GALRILOR.Resources;
using Xunit;

namespace SoltaRia.GALRILOR.Tests
{
    public class DomainTests
    {
        [Fact]
        public void BookValidationNamesTheMissingTitleAndTheTooLongField()
        {
            var book = new Book { Title = null, Price = "12345678901" };
            IDataErrorInfo info = book;

            Assert.False(book.IsValid);
            Assert.Equal(Strings.TitleMandatory, info["Title"]);
            // The Price message only has to mention the limit 10, and the value given has 11
            // characters.
            Assert.Contains("10", info["Price"]);
            Assert.True(new Book { Title = "Dune", Price = "9.99" }.IsValid);
        }

        /// <summary>
        /// ISBN-10 weights its digits from 10 down to 1 and needs a sum divisible by 11. For
        /// 0306406152 the first nine digits give 130, so the check digit is 2 and 3 fails, and X
        /// stands for 10. ISBN-13 weights its digits 1 and 3 in turn: 978030640615 sums to 93, so 7
        /// is right and 8 fails.
        /// </summary>
        [Theory]
        [InlineData("0306406152", "9780306406157", true)]
        [InlineData("080442957X", "9780804429573", true)]
        [InlineData("0306406153", "9780306406158", false)]
        public void IsbnAttributesAcceptOnlyCorrectCheckDigits(string isbn10, string isbn13, bool valid)
        {
            IDataErrorInfo book = new Book { ISBN10 = isbn10, ISBN13 = isbn13 };

            // A valid value may give either a null or an empty message, so null is read as empty.
            Assert.Equal(valid ? string.Empty : Strings.ISBN10NotCorrect, book["ISBN10"] ?? string.Empty);
            Assert.Equal(valid ? string.Empty : Strings.ISBN13NotCorrect, book["ISBN13"] ?? string.Empty);
        }

        [Fact]
        public void BookFileSizeIsShownInReadableUnits()
        {
            Assert.Equal("512 bytes", new BookFile { Size = 512 }.FormatSize);
            // 1536 × 1024 bytes is exactly 1.5 × 1024², so it is shown as 1.5 MB.
            Assert.Equal("1.5 MB", new BookFile { Size = 1536 * 1024 }.FormatSize);
            Assert.Equal("0 bytes", new BookFile().FormatSize);
        }

        [Fact]
        public void BookFileStoresItsPathRelativeToItsDrive()
        {
            var root = Path.GetPathRoot(Path.GetTempPath());
            var location = Path.Combine(root, "books", "dune", "dune.epub");
            var file = new BookFile { Drive = new Drive { Letter = root } };

            file.SetPath(location);

            // SetPath keeps only the part after the drive's Letter. With a root of C:\ the stored
            // Path is books\dune\dune.epub, and BookLocation joins the two back together.
            Assert.Equal(Path.Combine("books", "dune", "dune.epub"), file.Path);
            Assert.Equal(location, file.BookLocation);
        }

        [Fact]
        public void EntitiesCountTheirBooksInTheLibrary()
        {
            ApplicationController.Container = TestContainer.Create();
            var books = ApplicationController.Container.GetExportedValue<IEntityService>();
            var author = new Author { LastName = "Herbert" };
            var tag = new Tag { Name = "Classic" };
            var series = new Series { Name = "Dune" };
            var book = new Book { Title = "Dune", Series = series };
            book.Authors.Add(author);
            book.Tags.Add(tag);
            books.BooksRepository.AddRange(new[] { book, new Book { Title = "Other", Series = series } });

            // Both books share the series, so it counts 2, and a publisher on no book counts 0.
            Assert.Equal(1, author.BooksCount);
            Assert.Equal(1, tag.BooksCount);
            Assert.Equal(2, series.BooksCount);
            Assert.Equal(0, new Publisher().BooksCount);
        }
    }
}
