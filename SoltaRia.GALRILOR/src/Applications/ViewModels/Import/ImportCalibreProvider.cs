/*
 * Imports books from a SQLite library database in two passes. ImportBooksAsync reads the book rows
 * sorted by title, attaches ISBN, ASIN and Google identifiers to each, and flags ISBNs the
 * repository already holds. ConvertAsync turns the rows it is given into Book entities through
 * BookManager, querying link tables for authors, publisher, series, tags, description and rating,
 * and resolving file and cover paths under the database's folder. Each pass opens and closes its
 * own connection. A failure on one book is logged and that book is skipped, while other failures
 * are shown to the user and the partial result is returned.
 */
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Applications.Repository;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Domain;
using SoltaRia.Common;
using SQLite;
using StringTokenizer;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.IO;

namespace SoltaRia.GALRILOR.Applications.ViewModels.Import
{
    public class ImportCalibreProvider : BaseImport
    {

        /// <summary>
        /// Only the path is stored, because each pass opens its own connection from it.
        /// </summary>
        public ImportCalibreProvider(string databasePath)
        {
            DataBasePath = databasePath;
        }

        /// <summary>
        /// Builds one entity per row, querying the database once per related table for each book,
        /// and returns only the books whose conversion finished without an exception.
        /// </summary>
        public override async Task<List<Book>> ConvertAsync(CancellationTokenSource cts, IEntityService entityService, ICollection<ImportBook> books)
        {
            var booksConverted = new List<Book>();
            var recordsCount = 0;
            var booksCount = books.Count;
            // Declared outside the try so the finally block can close it even when opening or a
            // query throws.
            SQLiteAsyncConnection conn = null;
            try
            {
                // Book folders are relative to the database's folder, so a database at
                // C:\Lib\library.db gives C:\Lib as the root.
                var libraryFolder = Path.GetDirectoryName(DataBasePath);
                conn = new SQLiteAsyncConnection(DataBasePath, true);

                foreach (var book in books)
                {
                    try
                    {
                        // Breaking here still returns the books converted so far; the current book
                        // is not counted, converted or marked.
                        if (cts.Token.IsCancellationRequested)
                        {
                            break;
                        }

                        // Counted before conversion, so progress advances even for a book that
                        // later fails.
                        recordsCount = recordsCount + 1;
                        OnProgressChanged(new ProgressArgs(recordsCount, string.Format(Resources.Strings.Importingprog, recordsCount, booksCount), $"'{book.title}'"));


                        // If any later step throws, this entity is left out of the returned list.
                        var newBook = entityService.BooksRepository.Create();
                        var newBookManager = new BookManager(newBook);
                        newBookManager.SetTitle(book.title);
                        newBookManager.SetISBN10(book.ISBN10);
                        newBookManager.SetISBN13(book.ISBN13);
                        newBookManager.SetPublishDate(book.pubdate);
                        newBookManager.SetASIN(book.ASIN);
                        newBookManager.SetGoogleID(book.GoogleId);

                        // Each link row adds one author in query order; with the outer join, a
                        // link whose author row is missing yields a null name, which is passed on
                        // unchanged.
                        var authors = await conn.QueryAsync<StringT>(@"SELECT books_authors_link.id, books_authors_link.book, authors.name" +
                                   @" AS Name " +
                                   $@"FROM [books_authors_link] LEFT OUTER JOIN [authors] ON authors.id = books_authors_link.author WHERE books_authors_link.book={book.id}; ");
                        foreach (var author in authors)
                        {
                            newBookManager.AddAuthorByName(author.Name);
                        }


                        // ReSharper disable once StringLiteralTypo
                        var publisher = await conn.QueryAsync<StringT>(@"SELECT books_publishers_link.id, books_publishers_link.book, publishers.name" +
                                   @" AS Name " +
                                   $@"FROM [books_publishers_link] LEFT OUTER JOIN [publishers] ON publishers.id = books_publishers_link.publisher WHERE books_publishers_link.book={book.id}; ");
                        // Only the first publisher is used, and null is passed when the book has
                        // no publisher link.
                        var publisherName = publisher.FirstOrDefault()?.Name;
                        newBookManager.SetPublisherByName(publisherName);



                        // ReSharper disable once StringLiteralTypo
                        var newSeries = await conn.QueryAsync<StringT>(@"SELECT books_series_link.id, books_series_link.book, series.name" +
                                   @" AS Name " +
                                   $@"FROM [books_series_link] LEFT OUTER JOIN [series] ON series.id = books_series_link.series WHERE books_series_link.book={book.id}; ");
                        // As with the publisher, only the first series is kept, or null if there
                        // is none.
                        var seriessName = newSeries.FirstOrDefault()?.Name;
                        newBookManager.SetSeriesByName(seriessName);

                        // Unlike the publisher and series, every linked tag is added.
                        var tags = await conn.QueryAsync<StringT>(@"SELECT books_tags_link.id, books_tags_link.book, tags.name" +
                                               @" AS Name " +
                                               $@"FROM [books_tags_link] LEFT OUTER JOIN [tags] ON tags.id = books_tags_link.tag WHERE books_tags_link.book={book.id}; ");
                        foreach (var tag in tags)
                        {
                            newBookManager.AddTagByName(tag.Name);
                        }


                        // The text column is aliased as Name so the same StringT row type can
                        // carry it; only the first comment row is used.
                        var descriptions = await conn.QueryAsync<StringT>($@"SELECT text AS Name from comments where book={book.id};");
                        var description = descriptions.FirstOrDefault()?.Name;
                        newBookManager.SetDescription(description);

                        // ReSharper disable once StringLiteralTypo
                        var ratings = await conn.QueryAsync<StringT>(@"SELECT books_ratings_link.id, books_ratings_link.book, ratings.rating" +
                                   @" AS Name " +
                                   $@"FROM [books_ratings_link] LEFT OUTER JOIN [ratings] ON ratings.id = books_ratings_link.rating WHERE books_ratings_link.book={book.id}; ");
                        // The rating value is read through the Name column of StringT, whatever
                        // its type in the database; the source rates 0-10, the library 0-5.
                        newBookManager.SetRating(double.TryParse(ratings.FirstOrDefault()?.Name, out var rating) ? rating / 2 : (double?)null);


                        // Files and cover are looked up only when the book has a stored folder;
                        // otherwise the book is converted from metadata alone.
                        if (!string.IsNullOrEmpty(book.path))
                        {
                            // The stored path uses '/' separators, so "Author/Title (12)" becomes
                            // "Author\Title (12)" on Windows.
                            var path = book.path.Replace('/', Path.DirectorySeparatorChar);
                            // ReSharper disable once StringLiteralTypo
                            try
                            {
                                // This inner try means a failure to read file records is logged,
                                // but the cover is still set and the book is still returned.
                                var dataRecords = await conn.QueryAsync<data>($"select * from data where book={book.id}");
                                foreach (var dataRecord in dataRecords)
                                {

                                    var name = dataRecord.name;
                                    var size = dataRecord.uncompressed_size;
                                    var bookFileType = dataRecord.format;
                                    // The file name is the record's name plus its format as
                                    // stored; for example, name "Title" and format "EPUB" give
                                    // <library>\<book folder>\Title.EPUB.
                                    var bookFile = BookManager.CreateBookFile(Path.Combine(libraryFolder, path, $"{name}.{bookFileType}"), size);
                                    newBookManager.AddBookFile(bookFile);
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Logger.Error(e);
                            }


                            // The cover is expected at a fixed name in the book folder, and the
                            // file's existence is not checked here.
                            if (book.has_cover)
                            {
                                var imageFullPath = Path.Combine(libraryFolder, path, "cover.jpg");
                                newBookManager.SetFrontCoverLocation(imageFullPath);
                                newBookManager.SetThumbFromFront();
                            }


                        }
                        // Reached only when nothing above threw, so IsImported marks exactly the
                        // books that are in the returned list.
                        book.IsImported = true;
                        booksConverted.Add(newBook);
                    }
                    catch (Exception e)
                    {
                        // Catching per book lets the loop continue with the next book.
                        Log.Logger?.Error(e);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for failures outside the per-book steps, such as opening the connection
                // or resolving the folder; the books converted before the failure are still
                // returned.
                Log.Logger?.Error(ex);
                ApplicationController.ShowError(ex);
            }
            finally
            {
                if (conn != null)
                {
                    // Closed in every case, including after a cancel or an error.
                    await conn.CloseAsync();
                }
            }
            return booksConverted;
        }




        /// <summary>
        /// Reads every book row first and then enriches rows one by one; a cancel stops the
        /// enrichment, but all rows are still returned, with the remaining rows lacking identifiers
        /// and duplicate flags.
        /// </summary>
        public override async Task<List<ImportBook>> ImportBooksAsync(CancellationTokenSource cts, IEntityService entityService, Collection<CsvColumn> selectedTemplate = null)
        {
            // Stays null if the main query throws, and is then replaced with an empty list on
            // return.
            List<ImportBook> importCalibreBooks = null;
            {
                SQLiteAsyncConnection conn = null;
                try
                {
                    conn = new SQLiteAsyncConnection(DataBasePath, true);


                    // Rows are mapped onto ImportBook by column name, which is why its properties
                    // use these lowercase names.
                    importCalibreBooks = await conn.QueryAsync<ImportBook>(
                      "SELECT id, title, sort, timestamp, pubdate, series_index, author_sort, isbn, lccn ,path, flags ,uuid, has_cover, last_modified FROM [books] ORDER BY title; ");
                    foreach (var b in importCalibreBooks)
                    {
                        if (cts.Token.IsCancellationRequested)
                        {
                            break;
                        }

                        // ReSharper disable once StringLiteralTypo
                        var identifierList =
                            await conn.QueryAsync<identifiers>($"SELECT *  FROM [identifiers] WHERE identifiers.book={b.id}; ");

                        // Identifiers are applied in query order, so a later identifier of the
                        // same type overwrites an earlier one.
                        foreach (var identifier in identifierList)
                        {
                            // ReSharper disable once SwitchStatementMissingSomeCases
                            switch (identifier.type)
                            {
                                case "isbn":
                                    // An "isbn" identifier always overwrites ISBN13, even one
                                    // found earlier by the fallback below, and ISBN10 is then
                                    // derived from it.
                                    b.ISBN13 = ISBN.GetISBN13fromText(identifier.val, true);
                                    b.ISBN10 = ISBN.ConvertISBN13ToISBN10(b.ISBN13);

                                    break;
                                // ReSharper disable once StringLiteralTypo
                                case "amazon":
                                // ReSharper disable once StringLiteralTypo
                                case "mobi-asin":
                                    // Both Amazon identifier types fill the same property and are
                                    // kept only when exactly 10 characters long.
                                    if (identifier.val.Length != 10) // это AMAZON ASIN - 10км цифр
                                    {
                                        break;
                                    }
                                    b.ASIN = identifier.val;
                                    break;
                                // ReSharper disable once StringLiteralTypo
                                case "google":

                                    // A Google identifier is kept only when it is exactly 12
                                    // characters long; any other length is dropped.
                                    if (identifier.val.Length == 12)
                                    {
                                        b.GoogleId = identifier.val;
                                    }
                                    break;
                                // Ignored by the switch, but the value still goes through the ISBN
                                // fallback below.
                                case "sonybookid":
                                    break;
                            }

                            // Fallback: while no ISBN13 is known, any identifier value is tried as
                            // an ISBN, so an ISBN stored under another type still fills it. Once
                            // ISBN13 is set, later identifiers skip this step.
                            if (!string.IsNullOrEmpty(b.ISBN13)) continue;
                            b.ISBN13 = ISBN.GetISBN13fromText(identifier.val, true);
                            if (!string.IsNullOrEmpty(b.ISBN13))
                            {
                                b.ISBN10 = ISBN.ConvertISBN13ToISBN10(b.ISBN13);
                            }
                        }


                        // The duplicate check runs only for rows with an ISBN13, and it is true if
                        // the repository holds at least one matching book.
                        if (!string.IsNullOrEmpty(b.ISBN13))
                        {
                            var books = entityService.BooksRepository.FindBooksByIsbn13(b.ISBN13);
                            b.IsISBN13Exists = books.Any();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Logger?.Error(ex);
                    ApplicationController.ShowError(ex);
                }
                finally
                {
                    if (conn != null)
                    {
                        await conn.CloseAsync();
                    }
                }
            }

            // Never returns null, so callers get an empty list when the read fails.
            return importCalibreBooks ?? new List<ImportBook>();
        }

    }
}
