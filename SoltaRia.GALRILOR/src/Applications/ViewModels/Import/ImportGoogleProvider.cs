/*
 * Reads a Google Books XML export into ImportBook rows, then fetches fuller data for each row
 * through a site plugin registered for google.com and converts it to a Book. ImportBooks walks the
 * book elements, taking title, link, Google id, contributors and the first ISBN identifier, and
 * flags ISBN-13s already stored. Convert searches the plugin by each row's Google id and keeps a
 * converted result only when its id matches and it is valid. Both async overrides wrap these
 * methods in background tasks. Parse failures are logged and shown, while a failed conversion is
 * logged and its row skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Waf.Applications;
using System.Xml.Linq;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.GALRILOR.Domain;
using SoltaRia.GALRILOR.Resources;
using SoltaRia.Common;
using ISBN = SoltaRia.Common.ISBN;

namespace SoltaRia.GALRILOR.Applications.ViewModels.Import
{
    /// <summary>
    /// ImportGoogleProvider
    /// </summary>
  public class ImportGoogleProvider: BaseImport
  {
      /// <summary>
      /// The URL thumb
      /// </summary>
    public const string URL_THUMB = "http://books.google.com/books?id={0}&printsec=frontcover&img=1&zoom=1&h=100";

      /// <summary>
      /// Gets or sets the view.
      /// </summary>
    public IView View { get; set; }

      /// <summary>
      /// Initializes a new instance of the <see cref="ImportGoogleProvider"/> class.
      /// </summary>
      /// <param name="databasePath">The database path.</param>
      /// <param name="viewCore">The view.</param>
    public ImportGoogleProvider(string databasePath, IImportRootWindow viewCore)
    {
      // DataBasePath is the XML file that ImportBooks loads.
      DataBasePath = databasePath;
      View = viewCore;
    }

      /// <summary>
      /// Converts the asynchronous.
      /// </summary>
      /// <param name="cts">The CTS.</param>
      /// <param name="entityService">The entity service.</param>
      /// <param name="books">The books.</param>
      /// <returns></returns>
    public override async Task<List<Book>> ConvertAsync(CancellationTokenSource cts, IEntityService entityService, ICollection<ImportBook> books)
    {
      return await Task.Factory.StartNew(() => Convert( cts, entityService, books));
    }

      /// <summary>
      /// Converts the specified CTS.
      /// </summary>
      /// <param name="cts">The CTS.</param>
      /// <param name="entityService">The entity service.</param>
      /// <param name="books">The books.</param>
      /// <returns></returns>
    public List<Book> Convert(CancellationTokenSource cts, IEntityService entityService, ICollection<ImportBook> books)
    {
        var bookDatas = new List<Book>();
        int count = 0;
        int totalBooks = books.Count;

        // Site is lowercased before comparing, so "Google.com" also matches; plugins with a null
        // or empty site are skipped and the first match wins.
        var plugin = ApplicationController.Container.GetExportedValue<PluginController>().SitePlugins.FirstOrDefault(p => !string.IsNullOrEmpty(p.Site) && p.Site.ToLower() == "google.com");
        if (plugin==null)
        {
            // Without such a plugin nothing is converted, no progress is reported and no row is
            // marked imported.
            return new List<Book>();
        }

        // ToList iterates a copy of the collection rather than the caller's collection itself.
        foreach (var importBook in books.ToList())
        {
            // As in the CSV provider, cancelling here returns the books converted so far.
            if (cts.Token.IsCancellationRequested)
              break;
            count++;

            OnProgressChanged(new ProgressArgs(count,string.Format(Strings.Importingprog, count, totalBooks), "'" + importBook.title + "'"));

            // Each book triggers its own search by Google id; only the first result is used, and
            // only when its id (the result's Identifier) matches ignoring case.
            plugin.Search(importBook.GoogleId);
            var webbook = plugin.WebBooks.FirstOrDefault();
            if (webbook != null && string.Equals(importBook.GoogleId, webbook.Identifier, StringComparison.OrdinalIgnoreCase))
            {
                // Copies the id into GoogleID before conversion so the converted book carries it.
                webbook.GoogleID = webbook.Identifier;
                //convert
                try
                {
                    var converter = new WebBookConverter();
                    var book = converter.Convert(webbook);
                    // A null or invalid result is dropped and the row stays unmarked.
                    if (book?.IsValid == true)
                    {
                        bookDatas.Add(book);
                        importBook.IsImported = true;
                    }
                }
                catch (Exception exception)
                {
                    // The exception is logged and the loop moves on to the next row.
                    Log.Logger?.Error($"{exception}");
                }
            }
        }

      // Holds only valid converted books, so it can be shorter than the input.
      return bookDatas;
    }

      /// <summary>
      /// Imports the books asynchronous.
      /// </summary>
      /// <param name="cts">The CTS.</param>
      /// <param name="entityService">The entity service.</param>
      /// <param name="selectedTemplate">The selected template.</param>
      /// <returns></returns>
    public override async Task<List<ImportBook>> ImportBooksAsync(CancellationTokenSource cts, IEntityService entityService, System.Collections.ObjectModel.Collection<Helpers.CsvColumn> selectedTemplate = null)
    {
      // ConfigureAwait(true) resumes on the caller's captured context once parsing finishes.
      return await Task.Factory.StartNew(() => ImportBooks(cts, entityService)).ConfigureAwait(true);
    }

      /// <summary>
      /// Imports the books.
      /// </summary>
      /// <param name="cts">The CTS.</param>
      /// <param name="entityService">The entity service.</param>
      /// <returns>List.</returns>
    public List<ImportBook> ImportBooks(CancellationTokenSource cts, IEntityService entityService)
    {
      var bookDatas = new List<ImportBook>();

      try
      {
          // A missing file or malformed XML throws here and lands in the catch below with an empty
          // result.
          XDocument xDoc = XDocument.Load(DataBasePath);
          if (xDoc.Root != null)
          {
              // Only the first books element under the root is read.
              XElement books = xDoc.Root.Elements("books").Select(t => t).FirstOrDefault();
              if (books != null)
              {
                  var bookCollection = books.Elements("book").Select(t => t);
                  foreach (var bookCol in bookCollection)
                  {
                      if (cts.Token.IsCancellationRequested)
                          break;
                      var book = new ImportBook();
                      var x = bookCol.Elements("title").Select(t => t);
                      // Each field takes the text of the first matching child element, or an empty
                      // string when the element is absent.
                      book.title = x.FirstOrDefault() != null ? x.First().Value : string.Empty;

                      var xPath = bookCol.Elements("url").Select(t => t);
                      book.path = xPath.FirstOrDefault() != null ? xPath.First().Value : string.Empty;

                      var xid = bookCol.Elements("id").Select(t => t);
                      book.GoogleId = xid.FirstOrDefault() != null ? xid.First().Value : string.Empty;

                      var xAuthor = bookCol.Elements("contributor").Select(t => t);
                      // Contributors are comma-separated and trimmed, so "A. Smith, B. Jones"
                      // gives two authors without leading spaces.
                      var authors = xAuthor.FirstOrDefault() != null ? xAuthor.First().Value : "";
                      if (!string.IsNullOrEmpty(authors))
                      {
                          var result = authors.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                          foreach (var elements in result)
                          {
                              book.BaseAuthors.Add(new BaseAuthor(elements.Trim()));
                          }
                      }

                      if (!string.IsNullOrEmpty(book.GoogleId))
                      {
                          // The Google id fills the {0} slot of URL_THUMB to form the thumbnail
                          // address.
                          book.SmallImage = string.Format(URL_THUMB, book.GoogleId);
                      }

                      // Only the first identifier element is examined, and its type must equal
                      // "ISBN" exactly, case included.
                      var identifier = bookCol.Elements("identifier").Select(t => t);
                      if (identifier.FirstOrDefault() != null)
                      {
                          var isbnType =
                              identifier.FirstOrDefault().Elements("type").Select(t => t);
                          var isbnTypeValue = isbnType.FirstOrDefault() != null ? isbnType.First().Value : string.Empty;
                          if (isbnTypeValue == "ISBN")
                          {
                              var identifierValue =
                                  identifier.FirstOrDefault().Elements("value").Select(t => t);
                              var isbn = identifierValue.FirstOrDefault() != null ? identifierValue.First().Value : string.Empty;
                              // A valid ISBN-10 fills both fields, a valid ISBN-13 does the
                              // reverse, and a value passing neither check leaves both unset.
                              if (ISBN.CheckISBN10(isbn))
                              {
                                  book.ISBN10 = isbn;
                                  book.ISBN13 = ISBN.ConvertISBN10ToISBN13(isbn);
                              }
                              if (ISBN.CheckISBN13(isbn))
                              {
                                  book.ISBN13 = isbn;
                                  book.ISBN10 = ISBN.ConvertISBN13ToISBN10(isbn);
                              }
                          }
                      }

                      // Rows without a title are dropped even when they carry an ISBN.
                      if (!string.IsNullOrEmpty(book.title))
                      {
                          if (!string.IsNullOrEmpty(book.ISBN13))
                          {
                              // entityService must be non-null whenever a row has an ISBN-13;
                              // otherwise the resulting exception ends the parse through the catch
                              // below.
                              var isbnBook = entityService.BooksRepository.FindBooksByIsbn13(book.ISBN13);
                              book.IsISBN13Exists =  isbnBook.Any();
                          }
                          bookDatas.Add(book);
                      }
                  }
              }
          }
      }
      catch (Exception exept)
      {
        Log.Logger?.Error($"{exept}");
        // After logging, the error is shown to the user, and the rows gathered before the failure
        // are still returned.
        ApplicationController.ShowError(exept);
      }
      return bookDatas;
    }
  }
}
