/*
 * Imports books from a SQL Server Compact database file of an older library into the current
 * library in two phases. ImportBooksAsync scans the file's Book table and returns ImportBook
 * entries with each row's id, title and ISBNs, flagging those whose ISBN-13 already exists in the
 * current library. ConvertAsync takes such entries back and, for each one, reloads the full row by
 * GalrilorBookId. It fills a new repository-created Book through a BookManager with scalar fields,
 * covers, authors, publisher, series, genres, tags and file records. Both phases run on a pool
 * thread, open their own connection from DataBasePath, stop between items when the
 * CancellationTokenSource is cancelled, and return whatever they finished.
 */
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Applications.Repository;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Domain;
using SoltaRia.GALRILOR.Resources;
using System;
using System.Data.SqlServerCe;
using System.Linq;
using System.Collections.Generic;
using SoltaRia.GALRILOR.Applications.Controllers;
using System.Threading;
using System.IO;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Magpie;

namespace SoltaRia.GALRILOR.Applications.ViewModels.Import
{
    /// <summary>
    /// The only value the constructor sets is DataBasePath, and both phases read it each time they
    /// build a connection string. It can therefore point at a different file between calls, but it
    /// must name an openable SQL Server Compact file before either phase starts.
    /// </summary>
    public class ImportGalrilorProvider : BaseImport
    {
        /// <summary>
        /// The path is stored as given, without any check. A missing or unreadable file only shows
        /// up when connection.Open runs in ImportBooks or Convert. That call sits before their try
        /// blocks, so the exception leaves the task and is rethrown to whoever awaits it.
        /// </summary>
        public ImportGalrilorProvider(string dataBasePath)
        {
            DataBasePath = dataBasePath;
        }

        /// <summary>
        /// Each entry in books is looked up by its GalrilorBookId, so the entries should come from
        /// ImportBooksAsync on the same file. The returned list keeps the enumeration order of
        /// books but holds only the books whose conversion reached the end. An empty collection
        /// opens and closes the connection and returns an empty list.
        /// </summary>
        public override async Task<List<Book>> ConvertAsync(CancellationTokenSource cts, IEntityService entityService, ICollection<ImportBook> books)
        {
            // Runs the conversion on a pool thread so the caller's thread stays free while the
            // database is read.
            return await Task.Factory.StartNew(() => Convert(cts, entityService, books));
        }

        /// <summary>
        /// Opens one connection for the whole run and closes it in finally, whether the loop ends,
        /// is cancelled or throws.
        /// </summary>
        private List<Book> Convert(CancellationTokenSource cts, IEntityService entityService, ICollection<ImportBook> books)
        {
            // Holds only finished books. The early return on cancellation, the outer catch and the
            // final return all hand back this same list, so a caller always gets the books
            // finished before a stop or failure.
            var bookList = new List<Book>();
            // A one-based counter of books started, used only for progress. For example, it is 1
            // while the first entry is converted.
            var i = 0;
            // The count is read once before the loop and is used only as the total in the progress
            // text.
            var count = books.Count;

            // The path is wrapped in double quotes so that a path containing spaces or semicolons
            // stays one DataSource value. Max Database Size is a SQL Server Compact connection
            // setting, and ImportBooks builds the identical string, so both phases open the file
            // the same way.
            var connection = new SqlCeConnection
            {
                ConnectionString = "DataSource=\"" + DataBasePath + "\";" + "Max Database Size=2000"
            };
            // Opening comes before the try. If it fails, finally does not run, which is fine
            // because there is no open connection to close.
            connection.Open();

            // This outer try catches failures outside the per-book handling, such as enumerating
            // books. It logs them and still returns the partial list.
            try
            {
                foreach (var importBook in books)
                {
                    // Cancellation is checked only between books, so the book in progress always
                    // finishes; books already converted are still returned.
                    if (cts.Token.IsCancellationRequested)
                    {
                        // Returning from inside the try still runs the finally block, so the
                        // connection is closed on cancellation too.
                        return bookList;
                    }
                    i++;
                    // Progress counts books started, e.g. the third of ten reports 3 and "3 of 10"
                    // before its conversion runs.
                    OnProgressChanged(new ProgressArgs(i, string.Format(Strings.Importingprog, i, count), @"'" + importBook.title + @"'"));
                    // Errors from creating the book, running the main query or opening its reader
                    // land in the catch below. That catch shows them to the user and logs them,
                    // then the loop goes on to the next entry.
                    try
                    {
                        // The book is created through the repository before any field is read; a
                        // book that later fails is left out of the returned list.
                        var book = entityService.BooksRepository.Create();
                        // Every later setter writes into this book through bookManager. Title and
                        // both ISBNs come from the ImportBook entry read in the first phase, not
                        // from the row reloaded below.
                        var bookManager = new BookManager(book);
                        bookManager.SetTitle(importBook.title);
                        bookManager.SetISBN10(importBook.ISBN10);
                        bookManager.SetISBN13(importBook.ISBN13);

                        // Drive is joined twice under the aliases DriveFront and DriveBack so that
                        // the two drive rows' columns do not collide with each other or with
                        // Book.*. LEFT OUTER JOIN keeps books that have no cover drive, in which
                        // case every DriveFront* or DriveBack* column is null.
                        var selectGalrilorBookCommand = "SELECT DriveFront.DriveId AS DriveFrontDriveId, DriveFront.Serial AS DriveFrontSerial, DriveFront.Name AS DriveFrontName, DriveFront.Letter AS DriveFrontLetter, DriveFront.Type AS DriveFrontType, DriveBack.DriveId AS DriveBackDriveId, DriveBack.Serial AS DriveBackSerial, DriveBack.Name AS DriveBackName, DriveBack.Letter AS DriveBackLetter,  DriveBack.Type AS DriveBackType, Book.* FROM Book LEFT OUTER JOIN Drive AS DriveBack ON Book.DriveIdBackCover = DriveBack.DriveId " +
                                                    "LEFT OUTER JOIN Drive AS DriveFront ON Book.DriveIdFrontCover = DriveFront.DriveId WHERE (Book.BookId = @bookId) ORDER BY Book.Title";
                        using (var command = new SqlCeCommand(selectGalrilorBookCommand, connection))
                        {
                            // The Guid from the first phase is passed as a typed parameter, so the
                            // id is never spliced into the SQL text.
                            command.Parameters.AddWithValue("@bookId", importBook.GalrilorBookId);
                            // With SingleRow the body below runs at most once. If no row matches
                            // the id, nothing is added, IsImported stays false, and no error is
                            // raised or shown.
                            using (var bookReader = command.ExecuteReader(System.Data.CommandBehavior.SingleRow))
                            {
                                while (bookReader.Read())
                                {
                                    // table bookfull exists ?
                                    try
                                    {
                                        // These defaults reach SetBookFull unchanged when neither
                                        // source has a value. For example, a book with no BookFull
                                        // row passes null, empty and empty.
                                        byte[] thumb = null;
                                        var description = string.Empty;
                                        var toc = string.Empty;

                                        // When a BookFull table exists, thumb, description and TOC
                                        // come only from it; the Book row's own columns of those
                                        // names are then ignored. Older files without BookFull
                                        // keep them on the Book row.
                                        if (DataBaseController.TableExists(connection, "BookFull"))
                                        {
                                            // This statement is built and run once per book
                                            // because the query is parameterised by the current
                                            // book's id.
                                            var fullBookCommand = "SELECT Thumb, Description, TOC FROM [BookFull] WHERE BookId=@bookId";
                                            using (var bookFullCommand = new SqlCeCommand(fullBookCommand, connection))
                                            {
                                                bookFullCommand.Parameters.AddWithValue("@bookId", importBook.GalrilorBookId);
                                                using (var fullReader = bookFullCommand.ExecuteReader())
                                                {
                                                    // If several BookFull rows share the BookId, the
                                                    // last non-null value of each field wins.
                                                    while (fullReader.Read())
                                                    {
                                                        // GetOrdinal throws for a column name the reader
                                                        // does not have, so each optional column is checked
                                                        // with HasColumn first. Then IsDBNull filters SQL
                                                        // nulls.
                                                        if (fullReader.HasColumn("Thumb") && !fullReader.IsDBNull(fullReader.GetOrdinal("Thumb")))
                                                        {
                                                            // Unlike the Book-row branch below, a non-binary
                                                            // value here sets thumb back to null rather than
                                                            // keeping an earlier value.
                                                            thumb = fullReader.GetValue(fullReader.GetOrdinal("Thumb")) as byte[];
                                                        }

                                                        if (fullReader.HasColumn("Description") && !fullReader.IsDBNull(fullReader.GetOrdinal("Description")))
                                                        {
                                                            // ToString accepts either a text or an ntext column
                                                            // and stores the value as plain text.
                                                            description = fullReader.GetValue(fullReader.GetOrdinal("Description")).ToString();
                                                        }

                                                        if (fullReader.HasColumn("TOC") && !fullReader.IsDBNull(fullReader.GetOrdinal("TOC")))
                                                        {
                                                            toc = fullReader.GetValue(fullReader.GetOrdinal("TOC")).ToString();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (bookReader.HasColumn("Thumb") && !bookReader.IsDBNull(bookReader.GetOrdinal("Thumb")))
                                            {
                                                // The "as byte[]" cast yields null for a non-binary
                                                // value, and the null check keeps thumb unchanged in
                                                // that case.
                                                var newThumb = bookReader.GetValue(bookReader.GetOrdinal("Thumb")) as byte[];
                                                if (newThumb != null)
                                                {
                                                    thumb = newThumb;
                                                }
                                            }
                                            // Description and TOC from the Book row are only read
                                            // in this branch. They are ignored whenever BookFull
                                            // exists, even if BookFull has no row for this book.
                                            if (bookReader.HasColumn("Description") && !bookReader.IsDBNull(bookReader.GetOrdinal("Description")))
                                            {
                                                description = bookReader.GetValue(bookReader.GetOrdinal("Description")).ToString();
                                            }

                                            if (bookReader.HasColumn("TOC") && !bookReader.IsDBNull(bookReader.GetOrdinal("TOC")))
                                            {
                                                toc = bookReader.GetValue(bookReader.GetOrdinal("TOC")).ToString();
                                            }
                                        }

                                        // Called once per book even when nothing was found, with
                                        // null thumb and empty strings as the defaults.
                                        bookManager.SetBookFull(thumb, description, toc);

                                        // GetString requires SubTitle to be a character column.
                                        // Any other type throws, and the inner catch logs the
                                        // error and drops the whole book.
                                        if (bookReader.HasColumn("SubTitle") && !bookReader.IsDBNull(bookReader.GetOrdinal("SubTitle")))
                                        {
                                            bookManager.SetSubTitle(bookReader.GetString(bookReader.GetOrdinal("SubTitle")));
                                        }

                                        // The FrontCover value is joined to the front drive's
                                        // letter. For example, letter "D:\" and name
                                        // "Covers\a.jpg" give "D:\Covers\a.jpg". If the stored
                                        // name is already an absolute path, Path.Combine returns
                                        // it unchanged and the letter has no effect.
                                        if (bookReader.HasColumn("FrontCover") && !bookReader.IsDBNull(bookReader.GetOrdinal("FrontCover")))
                                        {
                                            // With no drive letter the path stays empty,
                                            // File.Exists returns false for it, and the cover is
                                            // skipped rather than stored as a bare file name.
                                            var fileFullPath = string.Empty;
                                            var frontCoverName = bookReader.GetString(bookReader.GetOrdinal("FrontCover"));

                                            // DriveFrontLetter is always selected by the aliased
                                            // join, so only a null check is needed here and no
                                            // HasColumn test.
                                            if (!bookReader.IsDBNull(bookReader.GetOrdinal("DriveFrontLetter")))
                                            {
                                                fileFullPath = Path.Combine(bookReader.GetString(bookReader.GetOrdinal("DriveFrontLetter")), frontCoverName);
                                            }
                                            // Only covers that exist on disk at import time are
                                            // kept; a missing file drops the cover without any
                                            // error.
                                            if (File.Exists(fileFullPath))
                                            {
                                                // The full, existing path is what gets stored. It is
                                                // not the name relative to the drive.
                                                bookManager.SetFrontCoverLocation(fileFullPath);
                                            }
                                        }
                                        // The back cover follows exactly the front cover's rules,
                                        // using the DriveBack columns from the second join.
                                        if (bookReader.HasColumn("BackCover") && !bookReader.IsDBNull(bookReader.GetOrdinal("BackCover")))
                                        {
                                            var fileFullPath = string.Empty;
                                            var backCoverName = bookReader.GetString(bookReader.GetOrdinal("BackCover"));
                                            if (!bookReader.IsDBNull(bookReader.GetOrdinal("DriveBackLetter")))
                                            {
                                                fileFullPath = Path.Combine(bookReader.GetString(bookReader.GetOrdinal("DriveBackLetter")), backCoverName);
                                            }

                                            if (File.Exists(fileFullPath))
                                            {
                                                bookManager.SetBackCoverLocation(fileFullPath);
                                            }
                                        }

                                        if (bookReader.HasColumn("Pages") && !bookReader.IsDBNull(bookReader.GetOrdinal("Pages")))
                                        {
                                            // Pages and Edition go through ToString so any numeric
                                            // or text column type is accepted.
                                            bookManager.SetPages(bookReader.GetValue(bookReader.GetOrdinal("Pages")).ToString());
                                        }

                                        // GetDateTime requires a datetime column. A null
                                        // PublishDate simply leaves the date unset.
                                        if (bookReader.HasColumn("PublishDate") && !bookReader.IsDBNull(bookReader.GetOrdinal("PublishDate")))
                                        {
                                            bookManager.SetPublishDate(bookReader.GetDateTime(bookReader.GetOrdinal("PublishDate")));
                                        }

                                        // Year, Month and Day are read separately from PublishDate
                                        // and each one is set independently. A row with only Year,
                                        // for example 1999, sets the year and leaves month and day
                                        // untouched. Each column must be an int for GetInt32.
                                        if (bookReader.HasColumn("Year") && !bookReader.IsDBNull(bookReader.GetOrdinal("Year")))
                                        {
                                            bookManager.SetYear(bookReader.GetInt32(bookReader.GetOrdinal("Year")));
                                        }

                                        if (bookReader.HasColumn("Month") && !bookReader.IsDBNull(bookReader.GetOrdinal("Month")))
                                        {
                                            bookManager.SetMonth(bookReader.GetInt32(bookReader.GetOrdinal("Month")));
                                        }

                                        if (bookReader.HasColumn("Day") && !bookReader.IsDBNull(bookReader.GetOrdinal("Day")))
                                        {
                                            bookManager.SetDay(bookReader.GetInt32(bookReader.GetOrdinal("Day")));
                                        }

                                        // The old row's DateAdd value is passed through. Leaving
                                        // it null skips the setter, so the book keeps whatever
                                        // value Create gave it.
                                        if (bookReader.HasColumn("DateAdd") && !bookReader.IsDBNull(bookReader.GetOrdinal("DateAdd")))
                                        {
                                            bookManager.SetDateAdd(bookReader.GetDateTime(bookReader.GetOrdinal("DateAdd")));
                                        }

                                        // Weight and Price are read with GetString, so they must
                                        // be character columns. A numeric column throws, and the
                                        // book is logged and dropped.
                                        if (bookReader.HasColumn("Weight") && !bookReader.IsDBNull(bookReader.GetOrdinal("Weight")))
                                        {
                                            bookManager.SetWeight(bookReader.GetString(bookReader.GetOrdinal("Weight")));
                                        }

                                        if (bookReader.HasColumn("Price") && !bookReader.IsDBNull(bookReader.GetOrdinal("Price")))
                                        {
                                            bookManager.SetPrice(bookReader.GetString(bookReader.GetOrdinal("Price")));
                                        }

                                        // Height, Width and Lenght use GetDouble and must be float
                                        // columns.
                                        if (bookReader.HasColumn("Height") && !bookReader.IsDBNull(bookReader.GetOrdinal("Height")))
                                        {
                                            bookManager.SetHeight(bookReader.GetDouble(bookReader.GetOrdinal("Height")));
                                        }

                                        if (bookReader.HasColumn("Width") && !bookReader.IsDBNull(bookReader.GetOrdinal("Width")))
                                        {
                                            bookManager.SetWidth(bookReader.GetDouble(bookReader.GetOrdinal("Width")));
                                        }

                                        // The column and setter are spelled "Lenght"; the lookup
                                        // must match the stored column name exactly or the value
                                        // is skipped.
                                        if (bookReader.HasColumn("Lenght") && !bookReader.IsDBNull(bookReader.GetOrdinal("Lenght")))
                                        {
                                            bookManager.SetLenght(bookReader.GetDouble(bookReader.GetOrdinal("Lenght")));
                                        }

                                        if (bookReader.HasColumn("Rating") && !bookReader.IsDBNull(bookReader.GetOrdinal("Rating")))
                                        {
                                            // GetInt16 requires the Rating column to be a
                                            // smallint; another type throws and the whole book is
                                            // logged and dropped.
                                            bookManager.SetRating(bookReader.GetInt16(bookReader.GetOrdinal("Rating")));
                                        }

                                        if (bookReader.HasColumn("Language") && !bookReader.IsDBNull(bookReader.GetOrdinal("Language")))
                                        {
                                            bookManager.SetLanguage(bookReader.GetString(bookReader.GetOrdinal("Language")));
                                        }
                                        if (bookReader.HasColumn("Binding") && !bookReader.IsDBNull(bookReader.GetOrdinal("Binding")))
                                        {
                                            // The old Binding column feeds the current book's
                                            // format.
                                            bookManager.SetFormat(bookReader.GetString(bookReader.GetOrdinal("Binding")));
                                        }
                                        if (bookReader.HasColumn("Edition") && !bookReader.IsDBNull(bookReader.GetOrdinal("Edition")))
                                        {
                                            bookManager.SetEdition(bookReader.GetValue(bookReader.GetOrdinal("Edition")).ToString());
                                        }
                                        if (bookReader.HasColumn("Link") && !bookReader.IsDBNull(bookReader.GetOrdinal("Link")))
                                        {
                                            bookManager.SetLink(bookReader.GetString(bookReader.GetOrdinal("Link")));
                                        }
                                        if (bookReader.HasColumn("Custom1") && !bookReader.IsDBNull(bookReader.GetOrdinal("Custom1")))
                                        {
                                            bookManager.SetCustom1(bookReader.GetString(bookReader.GetOrdinal("Custom1")));
                                        }
                                        if (bookReader.HasColumn("Custom2") && !bookReader.IsDBNull(bookReader.GetOrdinal("Custom2")))
                                        {
                                            bookManager.SetCustom2(bookReader.GetString(bookReader.GetOrdinal("Custom2")));
                                        }
                                        if (bookReader.HasColumn("Custom3") && !bookReader.IsDBNull(bookReader.GetOrdinal("Custom3")))
                                        {
                                            bookManager.SetCustom3(bookReader.GetString(bookReader.GetOrdinal("Custom3")));
                                        }
                                        if (bookReader.HasColumn("Custom4") && !bookReader.IsDBNull(bookReader.GetOrdinal("Custom4")))
                                        {
                                            bookManager.SetCustom4(bookReader.GetString(bookReader.GetOrdinal("Custom4")));
                                        }
                                        if (bookReader.HasColumn("Custom5") && !bookReader.IsDBNull(bookReader.GetOrdinal("Custom5")))
                                        {
                                            bookManager.SetCustom5(bookReader.GetString(bookReader.GetOrdinal("Custom5")));
                                        }
                                        if (bookReader.HasColumn("LCCN") && !bookReader.IsDBNull(bookReader.GetOrdinal("LCCN")))
                                        {
                                            bookManager.SetLCCN(bookReader.GetString(bookReader.GetOrdinal("LCCN")));
                                        }
                                        if (bookReader.HasColumn("LcCall") && !bookReader.IsDBNull(bookReader.GetOrdinal("LcCall")))
                                        {
                                            bookManager.SetLcCall(bookReader.GetString(bookReader.GetOrdinal("LcCall")));
                                        }
                                        if (bookReader.HasColumn("Dewey") && !bookReader.IsDBNull(bookReader.GetOrdinal("Dewey")))
                                        {
                                            bookManager.SetDewey(bookReader.GetString(bookReader.GetOrdinal("Dewey")));
                                        }
                                        if (bookReader.HasColumn("ASIN") && !bookReader.IsDBNull(bookReader.GetOrdinal("ASIN")))
                                        {
                                            bookManager.SetASIN(bookReader.GetString(bookReader.GetOrdinal("ASIN")));
                                        }
                                        if (bookReader.HasColumn("GoogleID") && !bookReader.IsDBNull(bookReader.GetOrdinal("GoogleID")))
                                        {
                                            bookManager.SetGoogleID(bookReader.GetString(bookReader.GetOrdinal("GoogleID")));
                                        }
                                        // The old IssueNumber column becomes the book's series
                                        // number. GetInt32 requires an int column.
                                        if (bookReader.HasColumn("IssueNumber") && !bookReader.IsDBNull(bookReader.GetOrdinal("IssueNumber")))
                                        {
                                            bookManager.SetSeriesNumber(bookReader.GetInt32(bookReader.GetOrdinal("IssueNumber")));
                                        }
                                        if (bookReader.HasColumn("Volume") && !bookReader.IsDBNull(bookReader.GetOrdinal("Volume")))
                                        {
                                            bookManager.SetVolume(bookReader.GetInt32(bookReader.GetOrdinal("Volume")));
                                        }

                                        // add author
                                        var selectAuthorInGalrilorCommand = "SELECT Author.*, Book.BookId FROM Author INNER JOIN AuthorBook ON Author.AuthorId = AuthorBook.AuthorId INNER JOIN Book ON AuthorBook.BookId = Book.BookId " +
                                                                       "WHERE (Book.BookId=@bookId)";
                                        // Authors are reached through the AuthorBook link table. A
                                        // book with no links yields no rows and no authors. Image,
                                        // About, Name, LastName and FirstName are read without
                                        // HasColumn checks, so the Author table must have all five
                                        // columns or GetOrdinal throws and the book is dropped.
                                        using (var authorCommand = new SqlCeCommand(selectAuthorInGalrilorCommand, connection))
                                        {
                                            authorCommand.Parameters.AddWithValue("@bookId", importBook.GalrilorBookId);
                                            using (var authorReader = authorCommand.ExecuteReader())
                                            {
                                                while (authorReader.Read())
                                                {
                                                    byte[] image = null;
                                                    var about = string.Empty;

                                                    // The as byte[] cast leaves image null for a
                                                    // non-binary value. The image and About text are
                                                    // read before the name branch so that both author
                                                    // paths carry them.
                                                    if (!authorReader.IsDBNull(authorReader.GetOrdinal("Image")))
                                                    {
                                                        image = authorReader.GetValue(authorReader.GetOrdinal("Image")) as byte[];
                                                    }

                                                    if (!authorReader.IsDBNull(authorReader.GetOrdinal("About")))
                                                    {
                                                        about = authorReader.GetValue(authorReader.GetOrdinal("About")).ToString();
                                                    }

                                                    // A non-null Name wins and the row ends here; split
                                                    // first and last names are only used when Name is
                                                    // null.
                                                    if (!authorReader.IsDBNull(authorReader.GetOrdinal("Name")))
                                                    {
                                                        var name = authorReader.GetValue(authorReader.GetOrdinal("Name")).ToString();
                                                        // The single Name string is handed over as-is, with
                                                        // about and image, to be turned into an author by
                                                        // AddAuthorByName.
                                                        bookManager.AddAuthorByName(name, about, image);
                                                        continue;
                                                    }
                                                    // A row with Name, LastName and FirstName all null
                                                    // adds no author and is skipped silently.
                                                    if (!authorReader.IsDBNull(authorReader.GetOrdinal("LastName")) ||
                                                        !authorReader.IsDBNull(authorReader.GetOrdinal("FirstName")))
                                                    {
                                                        // A missing half of the name becomes an empty
                                                        // string. For example, LastName "Smith" with a null
                                                        // FirstName gives FirstName "" and LastName "Smith".
                                                        var author = new Author
                                                        {
                                                            FirstName = authorReader.IsDBNull(authorReader.GetOrdinal("FirstName")) ? string.Empty : authorReader.GetString(authorReader.GetOrdinal("FirstName")),
                                                            LastName = authorReader.IsDBNull(authorReader.GetOrdinal("LastName")) ? string.Empty : authorReader.GetString(authorReader.GetOrdinal("LastName")),
                                                            Image = image,
                                                            About = about
                                                        };
                                                        bookManager.AddAuthor(author); continue;
                                                    }
                                                }
                                            }
                                        }
                                        // publisher
                                        if (!bookReader.IsDBNull(bookReader.GetOrdinal("PublisherId")))
                                        {
                                            // GetGuid requires PublisherId to be a
                                            // uniqueidentifier column. The null check above skips
                                            // books with no publisher, and the publisher is then
                                            // never touched.
                                            var publisherId = bookReader.GetGuid(bookReader.GetOrdinal("PublisherId"));
                                            var selectPublisherInGalrilorCommand = "SELECT * FROM Publisher WHERE Publisher.PublisherId=@publisherId;";
                                            using (var publisherCommand = new SqlCeCommand(selectPublisherInGalrilorCommand, connection))
                                            {
                                                publisherCommand.Parameters.AddWithValue("@publisherId", publisherId);
                                                // SingleRow is enough here because PublisherId
                                                // selects one row.
                                                using (var publisherReader = publisherCommand.ExecuteReader(System.Data.CommandBehavior.SingleRow))
                                                {
                                                    // SingleRow limits this loop to at most one pass. An
                                                    // id with no matching Publisher row leaves the
                                                    // publisher unset without an error.
                                                    while (publisherReader.Read())
                                                    {
                                                        // Name is read without a null check, so a publisher
                                                        // row with a null name throws and the whole book is
                                                        // dropped.
                                                        var name = publisherReader.GetString(publisherReader.GetOrdinal("Name"));
                                                        // Publishers, series, genres and tags are matched by
                                                        // name, so two old records with the same name merge
                                                        // into one current entity.
                                                        var publisher = entityService.PublisherRepository.GetByNameOrCreate(name);
                                                        // Image and About from the old file only fill
                                                        // blanks; values already on an existing publisher
                                                        // are never overwritten. Series, genres and tags
                                                        // follow the same rule.
                                                        if (publisher.Image == null && !publisherReader.IsDBNull(publisherReader.GetOrdinal("Image")))
                                                        {
                                                            publisher.Image = publisherReader.GetValue(publisherReader.GetOrdinal("Image")) as byte[];
                                                        }
                                                        if (string.IsNullOrEmpty(publisher.About) && !publisherReader.IsDBNull(publisherReader.GetOrdinal("About")))
                                                        {
                                                            publisher.About = publisherReader.GetString(publisherReader.GetOrdinal("About"));
                                                        }

                                                        // The entity returned by GetByNameOrCreate is the
                                                        // one linked, so a publisher reused across books is
                                                        // shared by all of them.
                                                        bookManager.SetPublisher(publisher);
                                                    }
                                                }
                                            }
                                        }
                                        // series
                                        if (!bookReader.IsDBNull(bookReader.GetOrdinal("SeriesId")))
                                        {
                                            // Series uses the same lookup as the publisher, except
                                            // the reader is opened without SingleRow. Every
                                            // matching row calls SetSeries in turn.
                                            var seriesId = bookReader.GetGuid(bookReader.GetOrdinal("SeriesId"));
                                            var selectSeriesInGalrilorCommand = "SELECT * FROM Series WHERE Series.SeriesId=@seriesId;";
                                            using (var seriesCommand = new SqlCeCommand(selectSeriesInGalrilorCommand, connection))
                                            {
                                                seriesCommand.Parameters.AddWithValue("@seriesId", seriesId);
                                                using (var seriesReader = seriesCommand.ExecuteReader())
                                                {
                                                    while (seriesReader.Read())
                                                    {
                                                        // Name is read without a null check, just as for the
                                                        // publisher.
                                                        var name = seriesReader.GetString(seriesReader.GetOrdinal("Name"));
                                                        var series = entityService.SeriesRepository.GetByNameOrCreate(name);
                                                        if (series.Image == null && !seriesReader.IsDBNull(seriesReader.GetOrdinal("Image")))
                                                        {
                                                            series.Image = seriesReader.GetValue(seriesReader.GetOrdinal("Image")) as byte[];
                                                        }
                                                        if (string.IsNullOrEmpty(series.About) && !seriesReader.IsDBNull(seriesReader.GetOrdinal("About")))
                                                        {
                                                            series.About = seriesReader.GetString(seriesReader.GetOrdinal("About"));
                                                        }

                                                        bookManager.SetSeries(series);
                                                    }
                                                }
                                            }
                                        }
                                        // add genre
                                        var selectGenreInGalrilorCommand = "SELECT Book.BookId, Genre.* FROM Genre INNER JOIN GenreBook ON Genre.GenreId = GenreBook.GenreId INNER JOIN Book ON GenreBook.BookId = Book.BookId " +
                                                                      "WHERE (Book.BookId=@bookId)";
                                        // Genres come through the GenreBook link table, one row
                                        // per link. Rows with a null Name are skipped, and each
                                        // named row is resolved by name and passed to AddGenre.
                                        using (var genreCommand = new SqlCeCommand(selectGenreInGalrilorCommand, connection))
                                        {
                                            genreCommand.Parameters.AddWithValue("@bookId", importBook.GalrilorBookId);
                                            using (var genreReader = genreCommand.ExecuteReader())
                                            {
                                                while (genreReader.Read())
                                                {
                                                    if (!genreReader.IsDBNull(genreReader.GetOrdinal("Name")))
                                                    {
                                                        var name = genreReader.GetString(genreReader.GetOrdinal("Name"));
                                                        // Because the lookup is by name, two old genres
                                                        // sharing a name resolve to the same entity here.
                                                        // Its Image and About are taken from whichever row
                                                        // first fills them.
                                                        var genre = entityService.GenresRepository.GetByNameOrCreate(name);
                                                        if (genre.Image == null && !genreReader.IsDBNull(genreReader.GetOrdinal("Image")))
                                                        {
                                                            genre.Image = genreReader.GetValue(genreReader.GetOrdinal("Image")) as byte[];
                                                        }
                                                        if (string.IsNullOrEmpty(genre.About) && !genreReader.IsDBNull(genreReader.GetOrdinal("About")))
                                                        {
                                                            genre.About = genreReader.GetString(genreReader.GetOrdinal("About"));
                                                        }
                                                        bookManager.AddGenre(genre);
                                                    }
                                                }
                                            }
                                        }
                                        // add tags
                                        var selectTagInGalrilorCommand = "SELECT Book.BookId, Tag.* FROM Book INNER JOIN TagBook ON Book.BookId = TagBook.BookId INNER JOIN Tag ON TagBook.TagId = Tag.TagId  " +
                                                                    "WHERE (Book.BookId=@bookId)";
                                        // Tags follow the genre steps exactly, using the TagBook
                                        // link table and the tags repository.
                                        using (var tagCommand = new SqlCeCommand(selectTagInGalrilorCommand, connection))
                                        {
                                            tagCommand.Parameters.AddWithValue("@bookId", importBook.GalrilorBookId);
                                            using (var tagReader = tagCommand.ExecuteReader())
                                            {
                                                while (tagReader.Read())
                                                {
                                                    if (!tagReader.IsDBNull(tagReader.GetOrdinal("Name")))
                                                    {
                                                        var name = tagReader.GetString(tagReader.GetOrdinal("Name"));
                                                        var tag = entityService.TagsRepository.GetByNameOrCreate(name);
                                                        if (tag.Image == null && !tagReader.IsDBNull(tagReader.GetOrdinal("Image")))
                                                        {
                                                            tag.Image = tagReader.GetValue(tagReader.GetOrdinal("Image")) as byte[];
                                                        }
                                                        if (string.IsNullOrEmpty(tag.About) && !tagReader.IsDBNull(tagReader.GetOrdinal("About")))
                                                        {
                                                            tag.About = tagReader.GetString(tagReader.GetOrdinal("About"));
                                                        }
                                                        bookManager.AddTag(tag);
                                                    }
                                                }
                                            }
                                        }

                                        // add book files
                                        if (DataBaseController.TableExists(connection, "BookFile"))
                                        {
                                            // Errors in the file step are only logged. The book is
                                            // still marked imported and returned, with whatever
                                            // files were added before the error.
                                            try
                                            {
                                                // BookFile is left-joined to Drive under the
                                                // DriveLocation alias, so a file without a drive row
                                                // still comes back with null DriveLocation* columns.
                                                var bookFileQuery = $"SELECT   BookFile.*,  \r\n" +
                                                                      $"                                                                DriveLocation.DriveId AS DriveLocationDriveId,\r\n" +
                                                                      $"                                                                DriveLocation.Serial AS DriveLocationSerial, \r\n" +
                                                                      $"                                                                DriveLocation.Name AS DriveLocationName, \r\n" +
                                                                      $"                                                                DriveLocation.Letter AS DriveLocationLetter,\r\n" +
                                                                      $"                                                                DriveLocation.Type AS DriveLocationType\r\n" +
                                                                      $"                                                                FROM [BookFile] LEFT JOIN Drive AS DriveLocation ON BookFile.DriveId = DriveLocation.DriveId\r\n" +
                                                                      "                                                                WHERE (BookFile.BookId=@bookId)";
                                                using (var bookFileCommand = new SqlCeCommand(bookFileQuery, connection))
                                                {
                                                    bookFileCommand.Parameters.AddWithValue("@bookId", importBook.GalrilorBookId);
                                                    using (var bookFileReader = bookFileCommand.ExecuteReader())
                                                    {
                                                        while (bookFileReader.Read())
                                                        {
                                                            // Size defaults to 0 and MD5 to null when their
                                                            // columns are null. Both values are passed only to
                                                            // the drive-based CreateBookFile calls below.
                                                            long size = 0;
                                                            if (!bookFileReader.IsDBNull(bookFileReader.GetOrdinal("Size")))
                                                            {
                                                                size = bookFileReader.GetInt64(bookFileReader.GetOrdinal("Size"));
                                                            }

                                                            string md5 = null;
                                                            if (!bookFileReader.IsDBNull(bookFileReader.GetOrdinal("MD5")))
                                                            {
                                                                md5 = bookFileReader.GetString(bookFileReader.GetOrdinal("MD5"));
                                                            }

                                                            // A file row with a null Path is skipped entirely,
                                                            // including the drive lookup.
                                                            if (!bookFileReader.IsDBNull(bookFileReader.GetOrdinal("Path")))
                                                            {
                                                                var fullPath = string.Empty;
                                                                var relativePath = bookFileReader.GetString(bookFileReader.GetOrdinal("Path"));
                                                                if (!bookFileReader.IsDBNull(bookFileReader.GetOrdinal("DriveLocationLetter")))
                                                                {
                                                                    // The letter is trimmed of a trailing separator and
                                                                    // then given exactly one. For example, "E:" and
                                                                    // "E:\" with "Books\a.pdf" both give
                                                                    // "E:\Books\a.pdf". Path.Combine on its own would
                                                                    // join "E:" and "Books\a.pdf" as "E:Books\a.pdf".
                                                                    fullPath = Path.Combine(bookFileReader.GetString(bookFileReader.GetOrdinal("DriveLocationLetter")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, relativePath);
                                                                }
                                                                // check Path with full path
                                                                if (File.Exists(fullPath))
                                                                {
                                                                    // The one-argument overload is used when the file is
                                                                    // reachable now. A null result adds nothing.
                                                                    var bookFile = BookManager.CreateBookFile(fullPath);
                                                                    if (bookFile != null)
                                                                    {
                                                                        bookManager.AddBookFile(bookFile);
                                                                    }
                                                                    // Skips the serial lookup below so the same file is
                                                                    // not added twice.
                                                                    continue;
                                                                }

                                                                // A null serial becomes the empty string, so every
                                                                // drive without a serial resolves to the same lookup
                                                                // key.
                                                                var serial = string.Empty;
                                                                // DriveLocationSerial comes from the left join and
                                                                // is null when the file has no drive row.
                                                                if (!bookFileReader.IsDBNull(bookFileReader.GetOrdinal("DriveLocationSerial")))
                                                                {
                                                                    serial = bookFileReader.GetString(bookFileReader.GetOrdinal("DriveLocationSerial"));
                                                                }

                                                                // An unreachable file is still recorded against its
                                                                // drive, matched by serial, so it can be found later
                                                                // when that drive is mounted under any letter.
                                                                var existedDrive = entityService.DrivesRepository.GetBySerial(serial);
                                                                // An existing drive with this serial is reused. Its
                                                                // stored letter, name and type are kept and not
                                                                // replaced by the old file's values.
                                                                if (existedDrive != null)
                                                                {
                                                                    // The drive, MD5 and size from the old row go with
                                                                    // the path, and a null result again adds nothing.
                                                                    var newBookFileWithRelativePath = BookManager.CreateBookFile(fullPath, existedDrive, md5, size);
                                                                    if (newBookFileWithRelativePath != null)
                                                                    {
                                                                        bookManager.AddBookFile(newBookFileWithRelativePath);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Missing letter, name or type values become empty
                                                                    // strings, so the new drive entry is still created.
                                                                    var dbLetter = string.Empty;
                                                                    var dbDriveType = string.Empty;
                                                                    var dbDriveName = string.Empty;
                                                                    if (!bookFileReader.IsDBNull(bookFileReader.GetOrdinal("DriveLocationLetter")))
                                                                    {
                                                                        dbLetter = bookFileReader.GetString(bookFileReader.GetOrdinal("DriveLocationLetter"));
                                                                    }
                                                                    if (!bookFileReader.IsDBNull(bookFileReader.GetOrdinal("DriveLocationName")))
                                                                    {
                                                                        dbDriveName = bookFileReader.GetString(bookFileReader.GetOrdinal("DriveLocationName"));
                                                                    }
                                                                    if (!bookFileReader.IsDBNull(bookFileReader.GetOrdinal("DriveLocationType")))
                                                                    {
                                                                        dbDriveType = bookFileReader.GetString(bookFileReader.GetOrdinal("DriveLocationType"));
                                                                    }
                                                                    // A new drive entry is created from the old file's
                                                                    // letter, name and type when no drive with this
                                                                    // serial exists yet.
                                                                    var drive = entityService.DrivesRepository.Add(serial, dbLetter, dbDriveName, dbDriveType);
                                                                    // This uses the same CreateBookFile overload as the
                                                                    // existing-drive branch, but with the drive just
                                                                    // added.
                                                                    var newBookFileWithRelativePath = BookManager.CreateBookFile(fullPath, drive, md5, size);
                                                                    if (newBookFileWithRelativePath != null)
                                                                    {
                                                                        bookManager.AddBookFile(newBookFileWithRelativePath);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                            catch (Exception ex)
                                            {
                                                // The whole exception is logged here. Execution then
                                                // continues to the IsImported step, so file errors
                                                // never drop the book.
                                                Log.Logger?.Error(ex);
                                            }
                                        }

                                        // A book counts as imported only after every step above
                                        // finished; any exception before this leaves IsImported
                                        // false and the book out of the result.
                                        importBook.IsImported = true;
                                        bookList.Add(book);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Only the message is logged and nothing is shown to the
                                        // user. The book is not added and its IsImported flag
                                        // stays false.
                                        Log.Logger?.Error(ex.Message);
                                    }
                                }
                            } // read book
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors at this level are both shown and logged, and then the foreach
                        // continues with the next entry.
                        ApplicationController.ShowError(e);
                        Log.Logger?.Error(e);
                    }
                }
            }
            catch (Exception e)
            {
                // Anything escaping the per-book handling ends the whole run. The finally block
                // still closes the connection, and the books finished so far are returned.
                Log.Logger?.Error(e);
            }
            finally
            {
                // This runs on every exit from the try, including the early return on
                // cancellation.
                connection?.Close();
            }
            return bookList;
        }

        /// <summary>
        /// This is the first phase. Each returned ImportBook carries the GalrilorBookId that
        /// ConvertAsync later uses to find the row again. Cancellation or a read error gives a
        /// shorter list, not an exception.
        /// </summary>
        public override async Task<List<ImportBook>> ImportBooksAsync(CancellationTokenSource cts, IEntityService entityService, Collection<CsvColumn> selectedTemplate= null)
        {
            // ConfigureAwait(true) resumes on the caller's context so the result can be bound to
            // the UI directly.
            return await Task.Factory.StartNew(() => ImportBooks(cts, entityService)).ConfigureAwait(true);
        }

        /// <summary>
        /// Lists every book in the old file by title with its ISBNs and flags those whose ISBN-13
        /// already exists in the current library. Cancellation stops the scan and returns the books
        /// read so far.
        /// </summary>
        private List<ImportBook> ImportBooks(CancellationTokenSource cts, IEntityService entityService)
        {
            // The result list is returned both when the scan finishes and when it stops early.
            var result = new List<ImportBook>();
            // The connection string is identical to Convert's, so both phases read the same file
            // in the same way.
            var connection = new SqlCeConnection
            {
                ConnectionString = "DataSource=\"" + DataBasePath + "\";" + "Max Database Size=2000"
            };
            // As in Convert, a failed open is outside the try and propagates to the awaiting
            // caller.
            connection.Open();

            try
            {
                // get collection from database
                var cmd = "SELECT BookId, Title, ISBN10, ISBN13 FROM Book ORDER BY Title ";
                // ORDER BY Title returns the entries sorted by title. Only the four listed columns
                // are read, and the full row is reloaded later in Convert.
                using (var command = new SqlCeCommand(cmd, connection))
                {
                    using (var bookReader = command.ExecuteReader())
                    {
                        while (bookReader.Read())
                        {
                            // The token is checked after Read has moved to a row, so the row just
                            // read is dropped. The break leaves both using blocks, which dispose
                            // the reader and the command.
                            if (cts.Token.IsCancellationRequested)
                            {
                                break;
                            }

                            // A new entry starts with the ImportBook defaults. Those defaults stay
                            // for any column found null below.
                            var importBook = new ImportBook();
                            // BookId is read without a null check; it must be a non-null GUID or
                            // the exception ends the scan and returns the partial list.
                            importBook.GalrilorBookId = bookReader.GetGuid(bookReader.GetOrdinal("BookId"));

                            if (!bookReader.IsDBNull(bookReader.GetOrdinal("Title")))
                            {
                                // Title goes through ToString, so any column type yields text. A
                                // null title leaves the entry's title at its default.
                                importBook.title = bookReader.GetValue(bookReader.GetOrdinal("Title")).ToString();
                            }

                            if (!bookReader.IsDBNull(bookReader.GetOrdinal("ISBN10")))
                            {
                                // GetString requires the ISBN columns to be character columns.
                                importBook.ISBN10 = bookReader.GetString(bookReader.GetOrdinal("ISBN10"));
                            }

                            if (!bookReader.IsDBNull(bookReader.GetOrdinal("ISBN13")))
                            {
                                importBook.ISBN13 = bookReader.GetString(bookReader.GetOrdinal("ISBN13"));
                            }
                            // search isbn13 in current library
                            if (!string.IsNullOrEmpty(importBook.ISBN13))
                            {
                                // One repository query runs per book that has an ISBN-13. Any
                                // reports true as soon as one match exists, so two existing books
                                // with that ISBN also give true. Books without an ISBN-13 keep the
                                // flag's default.
                                var books = entityService.BooksRepository.FindBooksByIsbn13(importBook.ISBN13);
                                importBook.IsISBN13Exists = books.Any();
                            }

                            // Every read row is added, whether or not its ISBN-13 already exists.
                            // The flag only marks it.
                            result.Add(importBook);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure here, such as a null BookId, ends the scan. The error is logged, and
                // the entries read before it are still returned.
                Log.Logger?.Error(e);
            }
            finally
            {
                // Closing happens after both success and failure. It also runs after the
                // cancellation break, once the using blocks have closed the reader.
                connection?.Close();
            }
            return result;
        }
    }
}
