/*
 * Reads a delimited text file at DataBasePath into ImportBook rows, then turns rows into Book
 * entities. ParseCsvFile reads records one by one, maps each cell by its position to the matching
 * template column's BindingPath, and passes the cell to SetBookParam, which fills one ImportBook
 * property. Rows whose ISBN-13 is already stored are flagged. Convert then feeds each ImportBook
 * through BookManager setters, splitting multi-value fields, and reports progress per book. The
 * async overrides run these steps on a background task, and the separator, qualifier and
 * header-skip settings are read from the user settings service on each use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Applications.Import.CSV;
using SoltaRia.GALRILOR.Applications.Repository;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Domain;
using SoltaRia.GALRILOR.Resources;
using SoltaRia.Common;
using SoltaRia.Common.Extensions;
using DataRecord = SoltaRia.GALRILOR.Applications.Import.CSV.DataRecord;

namespace SoltaRia.GALRILOR.Applications.ViewModels.Import
{
    /// <summary>
    /// ImportCsvProvider
    /// </summary>
  public class ImportCsvProvider:BaseImport
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="ImportCsvProvider"/> class.
      /// </summary>
      /// <param name="databasePath">The database path.</param>
      public ImportCsvProvider(string databasePath)
      {
          // ParseCsvFile opens this path as the CSV file itself, so it must name a readable file
          // before parsing.
          this.DataBasePath = databasePath;
      }

      /// <summary>
      /// Gets the delimiter.
      /// </summary>
      /// <returns></returns>
      private string GetDelimiter()
      {
          // The settings service is resolved from the container on every call, so a changed
          // delimiter takes effect on the next parse.
          return ApplicationController.Container.GetExportedValue<IUserSettingsService>().GetDelimiter();
      }

      /// <summary>
      /// Gets the text qualifier.
      /// </summary>
      /// <returns></returns>
      private string GetTextQualifier()
      {
          // Resolved anew on each call; ParseCsvFile calls this once per cell, so the lookup
          // repeats for every value read.
          return ApplicationController.Container.GetExportedValue<IUserSettingsService>().GetTextQualifier();
      }

      /// <summary>
      /// Parses the CSV file.
      /// </summary>
      /// <param name="isPreview">if set to <c>true</c> [is preview].</param>
      /// <param name="entityService">The entity service.</param>
      /// <param name="selectedTemplate">The selected template.</param>
      /// <returns></returns>
      public List<ImportBook> ParseCsvFile(bool isPreview, IEntityService entityService, Collection<CsvColumn> selectedTemplate)
      {
          var bookDatas = new List<ImportBook>();
          // FileShare.ReadWrite lets the file be read while another process still has it open for
          // writing; a missing file makes File.Open throw out of this method.
          using (var fileStream = File.Open(DataBasePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
          {
              using (var reader = new CsvReader(fileStream))
              {
                  // Convert.ToChar takes a one-character string; an empty or longer delimiter
                  // setting throws here instead of being cut. An empty qualifier quotes nothing.
                  reader.ValueSeparator = System.Convert.ToChar(GetDelimiter());
                  reader.ValueDelimiter = string.IsNullOrEmpty(GetTextQualifier()) ? '\0' : System.Convert.ToChar(GetTextQualifier());
                  DataRecord record = null;
                  // Counts every record read, including a skipped header, and drives both the
                  // header test and the preview limit below.
                  int recordIndex = 0;
                  while ((record = reader.ReadDataRecord()) != null)
                  {
                      var book = new ImportBook();
                      // Only record 0 can be skipped; incrementing recordIndex before continuing
                      // keeps later records from matching the test.
                      if (ApplicationController.Container.GetExportedValue<IUserSettingsService>().IsSkipFirstRow && recordIndex == 0)
                      {
                          recordIndex++;
                          continue;
                      }
                      // Template column position; it advances only for cells that have a template
                      // column, so with a 3-column template a 5-value row drops its 4th and 5th
                      // values.
                      int i = 0;
                      foreach (var value in record.Values)
                      {
                          if (selectedTemplate.Count > i)
                          {
                              string bindingPath = selectedTemplate[i].BindingPath;

                              if (!string.IsNullOrEmpty(GetTextQualifier()))
                              {
                                  // With a qualifier of " a binding path written as "title"
                                  // becomes title, so it can match a case in SetBookParam.
                                  bindingPath = bindingPath?.Trim(System.Convert.ToChar(GetTextQualifier()));
                              }
                              this.SetBookParam(value, bindingPath,book);
                              i += 1;
                          }
                      }
                      // The book is added before the existence check; because the list holds the
                      // same object, a flag set below still shows in the result.
                      bookDatas.Add(book);
                      recordIndex = recordIndex + 1;
                      // With header skipping, the header raises recordIndex to 1 and data rows
                      // raise it to 20, so a preview holds 19 books; without skipping it holds 20.
                      if (isPreview && recordIndex == 20)
                      {
                          break;
                      }
                      // When entityService is null or the row has no ISBN-13, IsISBN13Exists keeps
                      // its default; the book that ends a preview leaves the loop before reaching
                      // this check.
                      if (entityService!=null && !string.IsNullOrEmpty(book.ISBN13))
                      {
                          var books = entityService.BooksRepository.FindBooksByIsbn13(book.ISBN13);
                          book.IsISBN13Exists = books.Any();
                      }
                  }
              }
          }
          // An empty file, or one holding only a skipped header, yields an empty list.
          return bookDatas;
      }

      /// <summary>
      /// Sets the book property named by the template column.
      /// </summary>
      /// <param name="value">The value.</param>
      /// <param name="bindingPath">The property name.</param>
      /// <param name="book">The book.</param>
      private void SetBookParam(string value, string bindingPath, ImportBook book)
      {
          // A null or empty cell leaves the property at its default, so a blank cell never
          // overwrites a value set earlier.
          if (string.IsNullOrEmpty(value))
          {
              return;
          }
          // String switch matching is case-sensitive; a null or unknown binding path matches no
          // case and the cell is dropped.
          switch (bindingPath)
          {
              case "title":
                  book.title = value;
                  break;
              case "ISBN13":
                  // Stored as whatever ISBN.GetISBN13fromText returns for the cell, not the raw
                  // text.
                  book.ISBN13 = ISBN.GetISBN13fromText(value, true);
                  break;
              case "ISBN10":
                  // An ISBN-10 column passes through the same ISBN-13 step first and is then
                  // converted back to ISBN-10.
                  var isbn13 = ISBN.GetISBN13fromText(value, true);
                  book.ISBN10 = ISBN.ConvertISBN13ToISBN10(isbn13);
                  break;
              case "ASIN":
                  book.ASIN = value;
                  break;
              case "GoogleId":
                  book.GoogleId = value;
                  break;
              case "LCCN":
                  book.LCCN = value;
                  break;
              case "Format":
                  book.Format = value;
                  break;
              case "Weight":
                  book.Weight = value;
                  break;
              case "author_sort":
                  book.author_sort = value;
                  break;
              case "pubdate":
                  book.pubdate = value;
                  break;
              case "Publisher":
                  book.Publisher = value;
                  break;
              case "Series":
                  book.Series = value;
                  break;
              case "series_index":
                  int integer;
                  // A non-numeric index such as "2a" leaves series_index unset.
                  if (int.TryParse(value, out integer))
                  {
                      book.series_index = integer;
                  }
                  break;
              case "Genres":
                  book.Genres = value;
                  break;
              case "Tags":
                  book.Tags = value;
                  break;
              case "path":
                  book.path = value;
                  break;
              case "FrontCover":
                  book.FrontCover = value;
                  break;
              case "BackCover":
                  book.BackCover = value;
                  break;
              case "Pages":
                  book.Pages = value;
                  break;
              case "Custom1":
                  book.Custom1 = value;
                  break;
              case "Custom2":
                  book.Custom2 = value;
                  break;
              case "Custom3":
                  book.Custom3 = value;
                  break;
              case "Custom4":
                  book.Custom4 = value;
                  break;
              case "Custom5":
                  book.Custom5 = value;
                  break;
              case "Language":
                  book.Language = value;
                  break;
              case "Link":
                  book.Link = value;
                  break;
              case "Price":
                  book.Price = value;
                  break;
              case "Description":
                  book.Description = value;
                  break;
              case "Toc":
                  book.Toc = value;
                  break;
              case "Dewey":
                  book.Dewey = value;
                  break;
              case "LcCall":
                  book.LcCall = value;
                  break;
          }
      }

    /// <summary>
    /// Converts the asynchronous.
    /// </summary>
    /// <value name="cts">The CTS.</value>
    /// <param name="entityService">The entity service.</param>
    /// <param name="books">The books.</param>
    /// <returns></returns>
    public override async Task<List<Book>> ConvertAsync(CancellationTokenSource cts, IEntityService entityService, ICollection<ImportBook> books)
    {
      // StartNew runs Convert on a thread-pool task; exceptions thrown inside surface when the
      // returned task is awaited.
      return await Task.Factory.StartNew(() => this.Convert(cts, entityService, books));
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
      // Results keep input order; a cancelled run returns only the books converted before
      // cancellation.
      List<Book> importBooks = new List<Book>();
      int count = 0;
      int totalBooks = books.Count;

      foreach (var importBook in books)
      {
        if (cts.Token.IsCancellationRequested)
          break;
        count++;
        // count is 1-based: the third of 10 books reports 3 and a message formatted with 3 and 10,
        // plus the quoted title.
        this.OnProgressChanged(new ProgressArgs(count,string.Format(Strings.Importingprog, count, totalBooks), "'" + importBook.title + "'"));

        var bookManager = new BookManager(importBook.title);
        bookManager.SetISBN10(importBook.ISBN10);
        bookManager.SetISBN13(importBook.ISBN13);
        bookManager.SetASIN(importBook.ASIN);
        bookManager.SetGoogleID(importBook.GoogleId);
        bookManager.SetLCCN(importBook.LCCN);
        bookManager.SetFormat(importBook.Format);
        if (!string.IsNullOrEmpty(importBook.author_sort))
        {
          // Names are split on commas with empty entries dropped but not trimmed, so "Smith,
          // Jones" gives "Smith" and " Jones".
          foreach (string t in importBook.author_sort.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
          {
            importBook.BaseAuthors.Add(new BaseAuthor { Name = t });
          }

          // Adds the whole BaseAuthors list, which holds any authors already in it as well as
          // those just appended.
          bookManager.AddAuthors(importBook.BaseAuthors);
        }

        bookManager.SetPublishDate(importBook.pubdate);
        bookManager.SetPublisherByName(importBook.Publisher);
        bookManager.SetSeriesByName(importBook.Series);
        bookManager.SetSeriesNumber(importBook.series_index);
        if (!string.IsNullOrEmpty(importBook.Genres))
        {
          // Genres are separated by a double bar, so "Fantasy||Horror" yields two genres.
          var str = importBook.Genres.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
          bookManager.AddGenres(str);
        }
        if (!string.IsNullOrEmpty(importBook.Tags))
        {
          string[] tags = importBook.Tags.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
          bookManager.AddTags(tags);
        }
        if (!string.IsNullOrEmpty(importBook.path))
        {
              // path holds file names separated by single bars; each becomes a book file with an
              // empty second argument and a size of 0, and null results are skipped.
              string[] linkFiles = importBook.path.Split(new char[] {'|'}, StringSplitOptions.RemoveEmptyEntries);
              foreach (var file in linkFiles)
              {
                  var bookFile = BookManager.CreateBookFile(file, string.Empty, 0L);
                  if (bookFile != null)
                      bookManager.AddBookFile(bookFile);
              }
        }

        bookManager.SetFrontCoverLocation(importBook.FrontCover);
        bookManager.SetBackCoverLocation(importBook.BackCover);
        bookManager.SetPages(importBook.Pages);
        bookManager.SetCustom1(importBook.Custom1);
        bookManager.SetCustom2(importBook.Custom2);
        bookManager.SetCustom3(importBook.Custom3);
        bookManager.SetCustom4(importBook.Custom4);
        bookManager.SetCustom5(importBook.Custom5);
        bookManager.SetLanguage(importBook.Language);
        bookManager.SetWeight(importBook.Weight);
        // The first argument is passed as null; only description and table of contents come from
        // the row.
        bookManager.SetBookFull(null, importBook.Description, importBook.Toc);
        bookManager.SetPrice(importBook.Price);
        bookManager.SetLink(importBook.Link);
        bookManager.SetLcCall(importBook.LcCall);
        bookManager.SetDewey(importBook.Dewey);
        // Set only after every setter has run; an exception from a setter leaves this book
        // unmarked and ends the loop by propagating.
        importBook.IsImported = true;
        importBooks.Add(bookManager.Book);
      }
      return importBooks;
    }

      /// <summary>
      /// Imports the books asynchronous.
      /// </summary>
      /// <param name="cts">The CTS.</param>
      /// <param name="entityService">The entity service.</param>
      /// <param name="selectedTemplate">The selected template.</param>
      /// <returns></returns>
    public override async Task<List<ImportBook>> ImportBooksAsync(CancellationTokenSource cts, IEntityService entityService, Collection<CsvColumn> selectedTemplate)
    {
      // Runs a full, non-preview parse; ConfigureAwait(true) resumes on the caller's captured
      // context after the task completes.
      return await Task.Factory.StartNew(()=>ParseCsvFile(false,entityService, selectedTemplate)).ConfigureAwait(true);
    }
  }
}
