/*
 * Turns scanned files, web lookups and import records into Book entities, or updates an existing
 * Book from them, copying field by field and then raising BookConverted for each book that
 * BookController accepts. ConvertToBook walks the list given to the constructor and picks
 * ConvertScanBookToBook, ConvertWebBookToBook or ConvertImportBookToBook by each item's runtime
 * type. Those methods and the two Update methods set the title and ISBN, then all pass through
 * BaseBookInfoConvert, which fills the rest. Two flags steer it: withParameters makes each field
 * obey its transfer setting and the missing-data setting, and IsNewBook is handed to
 * BookController.ValidateBook. Publishers, series, authors, tags and genres are looked up
 * case-insensitively in the entity service and created there when absent; settings, entities and
 * the drive controller are resolved lazily from ApplicationController.Container.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Waf.Foundation;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Import;
using SoltaRia.GALRILOR.Applications.RTF;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Domain;
using AmazonHelper;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Resources;

namespace SoltaRia.GALRILOR.Applications
{
    /// <summary>
    /// TBaseBookInfo is the shared source shape; the concrete kind (ScanBook, WebBook, ImportBook)
    /// is tested at run time, so one instance can hold a mixed list. Several source properties are
    /// rewritten in place during conversion, so the source items change as well as the books.
    /// </summary>
    public class BookConverter<TBaseBookInfo> where TBaseBookInfo : IBaseBookInfo
    {
        /// <summary>
        /// Source items for ConvertToBook. Only the list constructor sets it, so after the
        /// parameterless constructor it stays null and ToList in ConvertToBook would throw
        /// ArgumentNullException; the single-book methods never read it.
        /// </summary>
        private readonly IEnumerable<TBaseBookInfo> listBaseBookInfo;
        /// <summary>
        /// Each Lazy resolves its service from the container on the first read of Value and returns
        /// that same instance afterwards, so building a converter does not need the container
        /// ready.
        /// </summary>
        private Lazy<IEntityService> entityService;
        private Lazy<LogicalDriveController> logicalDriveController;
        private Lazy<IUserSettingsService> settingsService;
        /// <summary>
        /// Receives the source item and the Book that was built or updated from it.
        /// </summary>
        public delegate void Converted(TBaseBookInfo delbook, Book book);
        /// <summary>
        /// Raised from BaseBookInfoConvert only after BookController.ValidateBook accepts the book;
        /// a book that fails that check produces no event.
        /// </summary>
        public event Converted BookConverted;
        /// <summary>
        /// Read by ConvertToBook after each item. Setting it stops the loop once the current item
        /// has finished, and the books gathered so far are returned.
        /// </summary>
        public bool IsCancel { get; set; }

        /// <summary>
        /// The sequence is stored as given and is not enumerated until ConvertToBook copies it with
        /// ToList.
        /// </summary>
        public BookConverter(IEnumerable<TBaseBookInfo> listBaseBookInfo)
        {
            Initialize();
            this.listBaseBookInfo = listBaseBookInfo;
        }


        /// <summary>
        /// For callers that only use the single-book public methods; listBaseBookInfo stays null.
        /// </summary>
        public BookConverter()
        {
            Initialize();
        }

        /// <summary>
        /// Only wraps the container lookups in Lazy, and no service is resolved here, so the order
        /// relative to the list assignment in the constructor does not matter.
        /// </summary>
        private void Initialize()
        {
            entityService = new Lazy<IEntityService>(() => { return ApplicationController.Container.GetExportedValue<IEntityService>(); });
            settingsService = new Lazy<IUserSettingsService>(() => { return ApplicationController.Container.GetExportedValue<IUserSettingsService>(); });
            logicalDriveController = new Lazy<LogicalDriveController>(() => { return ApplicationController.Container.GetExportedValue<LogicalDriveController>(); });
        }

        /// <summary>
        /// With no subscribers BookConverted is null and the call does nothing.
        /// </summary>
        protected void OnBookConverted(TBaseBookInfo delbook, Book book)
        {
            if (BookConverted != null)
            {
                BookConverted(delbook, book);
            }
        }

        /// <summary>
        /// For each item: choose the converter by runtime type, log and skip the item on an
        /// exception, and keep only books whose IsValid is true. An item that is none of the three
        /// types leaves book null and is dropped without a log entry. ToList copies the sequence
        /// first, so the loop enumerates a snapshot.
        /// </summary>
        public IEnumerable<Book> ConvertToBook()
        {
            List<Book> listBook = new List<Book>();
            Book book;
            foreach (TBaseBookInfo bookbase in listBaseBookInfo.ToList())
            {
                // Reset on every pass so the previous item's book cannot be added a second time
                // when this item fails or matches no type.
                book = null;
                try
                {
                    if (bookbase is ScanBook)
                    {
                        book = ConvertScanBookToBook(bookbase);
                    }
                    else if (bookbase is WebBook)
                    {
                        // Web items start from an empty Book; ConvertWebBookToBook fills it and
                        // returns the same instance.
                        book = ConvertWebBookToBook(bookbase, new Book());
                    }
                    else if (bookbase is ImportBook)
                    {
                        book = ConvertImportBookToBook(bookbase);
                    }
                }
                catch (Exception ex)
                {
                    // An exception drops only this item and the loop goes on. Because book is
                    // assigned only when a converter returns, it is still null after a throw.
                    Log.Logger.Error("e1RlCAZENhFg7ngPa8.YwCsC5GaowzBJ5GmW0", bookbase.Title, System.Environment.NewLine, ex);
                }
                if (book != null)
                {
                    // IsValid is checked independently of the ValidateBook call inside
                    // BaseBookInfoConvert, so whether the event fires and whether the book is
                    // returned are decided separately.
                    if (book.IsValid)
                    {
                        listBook.Add(book);
                    }
                }

                // Checked after the current book has been added, so the item in progress is part
                // of the partial result.
                if (IsCancel)
                {
                    return listBook;
                }
            }
            return listBook;
        }

        /// <summary>
        /// Fills the caller's book from a WebBook and returns the same Book reference it received.
        /// All work runs in the delegate given to DispatchService.Dispatch, and a bookbase that is
        /// not a WebBook leaves the book untouched. Title and ISBN13 follow the transfer settings
        /// here; BaseBookInfoConvert then runs with withParameters true and IsNewBook true.
        /// </summary>
        public Book ConvertWebBookToBook(TBaseBookInfo bookbase, Book book)
        {
            DispatchService.Dispatch(() =>
            {
                WebBook wbook = bookbase as WebBook;
                if (wbook != null)
                {
                    // BookFull is created only when missing, so an existing one on the caller's
                    // book is kept.
                    if (book.BookFull == null)
                    {
                        book.BookFull = new BookFull();
                    }
                    // The ValidateString(250) result is written back into the WebBook, so the
                    // source title changes too.
                    wbook.Title = wbook.Title.ValidateString(250);
                    // This rule is repeated for every setting-gated field: transfer off keeps the
                    // book's value, missing-data mode fills only an empty value, and otherwise the
                    // web value overwrites it. Example: book title "X" and web title "Y" stay "X"
                    // in missing-data mode and become "Y" otherwise.
                    if (settingsService.Value.IsTitleTransfer)
                    {
                        if (settingsService.Value.IsUpdateMissingData)
                        {
                            if (string.IsNullOrEmpty(book.Title))
                            {
                                book.Title = wbook.Title;
                            }

                        }
                        else
                        {
                            book.Title = wbook.Title;
                        }

                    }

                    // A null or empty web ISBN13 never clears the book's value. Two fixed
                    // substrings are removed from the web value before it is stored, in both
                    // branches.
                    if (settingsService.Value.IsISBN13Transfer && !string.IsNullOrEmpty(wbook.ISBN13))
                    {
                        if (settingsService.Value.IsUpdateMissingData)
                        {
                            if (string.IsNullOrEmpty(book.ISBN13))
                            {
                                book.ISBN13 = wbook.ISBN13.Replace("e1RlCAZENhFg7ngPa8.fvllqaLLyXH23aFSl1", string.Empty).Replace("e1RlCAZENhFg7ngPa8.fTDPlÞh6zHfØ46NQPm", string.Empty);
                            }
                        }
                        else
                        {
                            book.ISBN13 = wbook.ISBN13.Replace("e1RlCAZENhFg7ngPa8.kMVK3æs4ßwqUKDbsxW", string.Empty).Replace("e1RlCAZENhFg7ngPa8.s9VSucVRKVwj7ejWöC", string.Empty);
                        }
                    }

                    // withParameters true makes every later field obey its own transfer setting;
                    // IsNewBook true is passed on to BookController.ValidateBook.
                    BaseBookInfoConvert(bookbase, book,true, true);
                }
            });
            return book;
        }

        /// <summary>
        /// Performs the same steps as ConvertWebBookToBook. The only difference is that IsNewBook
        /// false is passed to BaseBookInfoConvert, so BookController.ValidateBook receives false
        /// for this book. Choose between the two methods by the IsNewBook value that validation
        /// should get.
        /// </summary>
        public Book UpdateBookFromWebBook(TBaseBookInfo bookbase, Book book)
        {
            DispatchService.Dispatch(() =>
            {
                WebBook wbook = bookbase as WebBook;
                if (wbook != null)
                {
                    if (book.BookFull == null)
                    {
                        book.BookFull = new BookFull();
                    }
                    // The source title is rewritten here as well, exactly as in
                    // ConvertWebBookToBook.
                    wbook.Title = wbook.Title.ValidateString(250);
                    if (settingsService.Value.IsTitleTransfer)
                    {
                        if (settingsService.Value.IsUpdateMissingData)
                        {
                            if (string.IsNullOrEmpty(book.Title))
                            {
                                book.Title = wbook.Title;
                            }

                        }
                        else
                        {
                            book.Title = wbook.Title;
                        }

                    }

                    // ISBN13 follows the same missing-data rule as the title, with the same two
                    // substrings removed.
                    if (settingsService.Value.IsISBN13Transfer && !string.IsNullOrEmpty(wbook.ISBN13))
                    {
                        if (settingsService.Value.IsUpdateMissingData)
                        {
                            if (string.IsNullOrEmpty(book.ISBN13))
                            {
                                book.ISBN13 = wbook.ISBN13.Replace("e1RlCAZENhFg7ngPa8.zñwsMhCN4dVvxRIXLD", string.Empty).Replace("e1RlCAZENhFg7ngPa8.Dl1duI3a8PgmþX5OüP", string.Empty);
                            }
                        }
                        else
                        {
                            book.ISBN13 = wbook.ISBN13.Replace("e1RlCAZENhFg7ngPa8.DGToSeUgv8RrÞ7PIXi", string.Empty).Replace("e1RlCAZENhFg7ngPa8.ãvJvTypXd3SUEY5p1a", string.Empty);
                        }
                    }

                    // IsNewBook false is the only difference from ConvertWebBookToBook.
                    BaseBookInfoConvert(bookbase, book, true, false);
                }
            });
            return book;
        }

        /// <summary>
        /// Writes into the Book held by the ScanBook's UpdateBook instead of creating one, and
        /// returns nothing; callers see the result on that Book or through BookConverted.
        /// withParameters false means BaseBookInfoConvert copies every non-empty source field
        /// without consulting the transfer settings, and IsNewBook is false.
        /// </summary>
        public void UpdateBookFromScanBook(TBaseBookInfo bookbase)
        {
            DispatchService.Dispatch(() =>
            {
                ScanBook scanbook = bookbase as ScanBook;
                if (scanbook != null)
                {
                    Book book = scanbook.UpdateBook;
                    // The scan title is used only when metadata extraction is on and the title is
                    // non-empty; otherwise UpdateBook keeps its title.
                    if (settingsService.Value.ExtractMetaData)
                    {
                        if (!string.IsNullOrEmpty(scanbook.Title))
                        {
                            book.Title = scanbook.Title.ValidateString(250);
                        }
                    }

                    // Any one of the three extraction settings lets the selected ISBN13 through;
                    // an empty selection keeps the existing value.
                    if (settingsService.Value.ExtractISBNFileName || settingsService.Value.ExtractISBNFileContent || settingsService.Value.ExtractMetaData)
                    {
                        if (!string.IsNullOrEmpty(scanbook.SelectedISBN13))
                        {
                            book.ISBN13 = scanbook.SelectedISBN13;
                        }
                    }
                    BaseBookInfoConvert(bookbase, book, false, false);
                }
            });
        }

        /// <summary>
        /// Builds a new Book from a ScanBook. The title falls back to Name, ISBN13 comes from
        /// SelectedISBN13, and location and size come from FullPath. BaseBookInfoConvert then runs
        /// with withParameters false, so transfer settings do not filter fields, and with IsNewBook
        /// true. Unlike the web path, this method does not wrap its work in
        /// DispatchService.Dispatch, although BaseBookInfoConvert still dispatches the author, tag
        /// and genre steps.
        /// </summary>
        private Book ConvertScanBookToBook(TBaseBookInfo bookbase)
        {
            ScanBook scanbook = bookbase as ScanBook;
            Book book = new Book() { BookFull = new BookFull() };
            // A non-ScanBook yields an empty Book with only BookFull set, and BaseBookInfoConvert
            // is not run for it.
            if (scanbook == null) { return book; }

            // Example: Title empty and Name "novel" gives "novel"; Title "Dune" gives "Dune"
            // whatever Name holds; both empty leaves the title unset.
            if (string.IsNullOrEmpty(scanbook.Title) && !string.IsNullOrEmpty(scanbook.Name))
            {
                book.Title = scanbook.Name.ValidateString(250);
            }
            else if (!string.IsNullOrEmpty(scanbook.Title))
            {
                book.Title = scanbook.Title.ValidateString(250);
            }

            if (!string.IsNullOrEmpty(scanbook.SelectedISBN13))
            {
                book.ISBN13 = scanbook.SelectedISBN13;
            }

            // Size is copied only when SetBookLocation reports success, so a book whose location
            // could not be set gets no size.
            if (logicalDriveController.Value.SetBookLocation(book, scanbook.FullPath))
            {
                book.Size = scanbook.Size;
            }

            BaseBookInfoConvert(bookbase, book, false, true);
            return book;
        }

        /// <summary>
        /// Public, and called by ConvertToBook only for ImportBook items; any other type fails the
        /// ImportBook cast below with InvalidCastException. The title is copied as given, without
        /// ValidateString.
        /// </summary>
        public Book ConvertImportBookToBook(TBaseBookInfo importBook)
        {
            Book book;
            book = new Book() { BookFull = new BookFull() };
            if (!string.IsNullOrEmpty(importBook.Title))
            {
                book.Title = importBook.Title;
            }

            // The import's ISBN10 field may hold either form. Both checks run on the same value:
            // one that passes CheckISBN10 goes to ISBN10, one that passes CheckISBN13 goes to
            // ISBN13, and one failing both is dropped.
            if (!string.IsNullOrEmpty(importBook.ISBN10))
            {
                if (ISBN.CheckISBN10(importBook.ISBN10))
                {
                    book.ISBN10 = importBook.ISBN10;
                }
                if (ISBN.CheckISBN13(importBook.ISBN10))
                {
                    book.ISBN13 = importBook.ISBN10;
                }
            }

            // The cast goes through object because C# does not allow a direct cast from the type
            // parameter to the ImportBook class. The result of SetBookLocation is ignored here and
            // Size is not set.
            logicalDriveController.Value.SetBookLocation(book, ((ImportBook)(object)importBook).File);

            BaseBookInfoConvert(importBook, book, false, true);
            return book;
        }

        /// <summary>
        /// Copies all remaining fields from the source onto book, then validates the book and
        /// raises BookConverted. Most fields share one pattern: an empty source value is skipped;
        /// with withParameters false the value is copied straight; with it true the field's
        /// transfer setting must be on, and the missing-data setting then limits the copy to a
        /// target that is null, empty or not positive. Binding, FormatedPrice, Language,
        /// PublicationDate and Weight are rewritten in place on scanbook. An exception is logged
        /// and ends the method before the event.
        /// </summary>
        private void BaseBookInfoConvert(TBaseBookInfo scanbook, Book book,bool withParameters, bool IsNewBook)
        {
            try
            {
                // Runs for every path and regardless of withParameters, on the title the caller
                // already set. Any character of SplitChar separates. Only the text before the
                // first separator becomes the title, and everything after it, later separators
                // included, becomes the subtitle. Example with SplitChar ":" and title "Dune: Part
                // Two: Notes": values[0] is "Dune", the title becomes "Dune", and Remove(0, 5)
                // leaves " Part Two: Notes", trimmed to "Part Two: Notes".
                if (settingsService.Value.IsSplitTitle)
                {
                    string s = book.Title;
                    if (!string.IsNullOrEmpty(s))
                    {
                        string[] values = s.Split(settingsService.Value.SplitChar.ToCharArray());
                        if (values.Length >= 2)
                        {
                            // A title that starts with a separator gives an empty values[0], and
                            // the title is left whole.
                            if (!string.IsNullOrEmpty(values[0]))
                            {
                                string title = values[0].Trim();
                                title = title.ValidateString(250);
                                book.Title = title;
                                // values[0].Length + 1 skips the first segment plus exactly one
                                // separator character, which is why the untrimmed segment length
                                // is used.
                                string subtitle = s.Remove(0, values[0].Length + 1).Trim();
                                subtitle = subtitle.ValidateString(200);
                                book.SubTitle = subtitle;
                            }
                        }
                    }
                }

                // In missing-data mode the Publisher reference is checked for null, not its name.
                if (!string.IsNullOrEmpty(scanbook.Publisher))
                {
                    if (withParameters)
                    {
                        if (settingsService.Value.IsPublisherTransfer)
                        {
                            if (settingsService.Value.IsUpdateMissingData)
                            {
                                if (book.Publisher == null)
                                {
                                    SetPublisher(scanbook, book);
                                }
                            }
                            else
                            {
                                SetPublisher(scanbook, book);
                            }
                        }
                    }
                    else
                    {
                        SetPublisher(scanbook, book);
                    }
                }

                // Same pattern as the publisher; missing-data mode checks the Series reference for
                // null.
                if (!string.IsNullOrEmpty(scanbook.Series))
                {
                    if (withParameters)
                    {
                        if (settingsService.Value.IsSeriesTransfer)
                        {
                            if (settingsService.Value.IsUpdateMissingData)
                            {
                                if (book.Series == null)
                                {
                                    SetSeries(scanbook, book);
                                }
                            }
                            else
                            {
                                SetSeries(scanbook, book);
                            }
                        }
                    }
                    else
                    {
                        SetSeries(scanbook, book);
                    }

                }

                // Cover files are handled for scans regardless of withParameters.
                // SaveFrontCoverFile runs first, so an existing cover file is moved into the cover
                // folder before the in-memory FrontCover is saved. Both steps may rewrite
                // sbook.LargeImage before the LargeImage step below reads it.
                if (scanbook is ScanBook)
                {
                    ScanBook sbook = scanbook as ScanBook;
                    if (!string.IsNullOrEmpty(sbook.MD5))
                    {
                        book.MD5 = sbook.MD5;
                    }
                    SaveFrontCoverFile(book, sbook);
                    ByteFrontCoverFromScanBook(book, sbook);
                }

                // Reads LargeImage after the two cover steps, so for a scan it sees the path they
                // stored.
                if (!string.IsNullOrEmpty(scanbook.LargeImage))
                {
                    if (withParameters)
                    {
                        if (settingsService.Value.IsFrontCoverTransfer)
                        {
                            if (settingsService.Value.IsUpdateMissingData)
                            {
                                if (string.IsNullOrEmpty(book.FrontCover))
                                {
                                    SetFrontLocation(scanbook, book);
                                }
                            }
                            else
                            {
                                SetFrontLocation(scanbook, book);
                            }

                        }
                    }
                    else
                    {
                        SetFrontLocation(scanbook, book);
                    }
                }

                if (!string.IsNullOrEmpty(scanbook.BackImage))
                {
                    if (withParameters)
                    {
                        if (settingsService.Value.IsBackCoverTransfer)
                        {
                            if (settingsService.Value.IsUpdateMissingData)
                            {
                                if (string.IsNullOrEmpty(book.BackCover))
                                {
                                    SetBackCoverLocation(scanbook, book);
                                }
                            }
                            else
                            {
                                SetBackCoverLocation(scanbook, book);
                            }

                        }
                    }
                    else
                    {
                        SetBackCoverLocation(scanbook, book);
                    }
                }

                // ResizeThumb runs right after each assignment, so the stored thumb follows the
                // ThumbHeight setting; a thumb kept in missing-data mode is not resized again.
                if (scanbook.Thumb != null)
                {
                    if (withParameters)
                    {
                        if (settingsService.Value.IsThumbTransfer)
                        {
                            if (settingsService.Value.IsUpdateMissingData)
                            {
                                if (book.Thumb == null)
                                {
                                    book.Thumb = scanbook.Thumb;
                                    ImageHelper.ResizeThumb(book, settingsService.Value.ThumbHeight);
                                }
                            }
                            else
                            {
                                book.Thumb = scanbook.Thumb;
                                ImageHelper.ResizeThumb(book, settingsService.Value.ThumbHeight);
                            }
                        }
                    }
                    else
                    {
                        book.Thumb = scanbook.Thumb;
                        ImageHelper.ResizeThumb(book, settingsService.Value.ThumbHeight);
                    }
                }

                // Only a whole number is used: "350" gives 350, while "350 pages" fails TryParse
                // and is ignored. In missing-data mode a count of zero or below counts as missing.
                int pages;
                if (!string.IsNullOrEmpty(scanbook.NumberOfPages) && int.TryParse(scanbook.NumberOfPages, out pages))
                {
                    if (withParameters)
                    {
                        if (settingsService.Value.IsPagesTransfer)
                        {
                            if (settingsService.Value.IsUpdateMissingData)
                            {
                                if (book.Pages <= 0)
                                {
                                    book.Pages = pages;
                                }
                            }
                            else
                            {
                                book.Pages = pages;
                            }

                        }
                    }
                    else
                    {
                        book.Pages = pages;
                    }
                }

                // The text is parsed as a double using the current culture and rounded to a short.
                // Math.Round rounds halves to even by default: "4.6" gives 5, "2.5" gives 2, "3.5"
                // gives 4. In missing-data mode a null or non-positive rating counts as missing.
                if (!string.IsNullOrEmpty(scanbook.Rating))
                {
                    if (withParameters)
                    {
                        if (settingsService.Value.IsRatingTransfer)
                        {
                            double val;
                            if (settingsService.Value.IsUpdateMissingData)
                            {
                                if ((int?)book.Rating <= 0 || book.Rating == null)
                                {
                                    if (double.TryParse(scanbook.Rating, out val))
                                    {
                                        book.Rating = (short)Math.Round(val);
                                    }
                                }
                            }
                            else
                            {
                                if (double.TryParse(scanbook.Rating, out val))
                                {
                                    book.Rating = (short)Math.Round(val);
                                }
                            }
                        }
                    }
                    else
                    {
                        double val;
                        if (double.TryParse(scanbook.Rating, out val))
                        {
                            book.Rating = (short)Math.Round(val);
                        }
                    }
                }

                // Stored as RTF converted from the source HTML. In missing-data mode a non-null
                // description still counts as missing when its RTF converts to text that is empty
                // after three fixed substrings are removed, so an RTF value with no remaining text
                // is replaced.
                if (!string.IsNullOrEmpty(scanbook.Description))
                {
                    if (withParameters)
                    {
                        if (settingsService.Value.IsDescriptionTransfer)
                        {
                            if (settingsService.Value.IsUpdateMissingData)
                            {
                                if (book.Description == null)
                                {
                                    book.Description = RtfConverter.ConvertHTMLtoRTF(scanbook.Description);
                                }
                                else
                                {
                                    string desc = RtfConverter.ConvertRTFtoText(book.Description).Replace("e1RlCAZENhFg7ngPa8.", string.Empty).Replace("e1RlCAZENhFg7ngPa8.", string.Empty).Replace("e1RlCAZENhFg7ngPa8.", string.Empty);
                                    if (string.IsNullOrEmpty(desc))
                                    {
                                        book.Description = RtfConverter.ConvertHTMLtoRTF(scanbook.Description);
                                    }
                                }
                            }
                            else
                            {
                                book.Description = RtfConverter.ConvertHTMLtoRTF(scanbook.Description);
                            }

                        }
                    }
                    else
                    {
                        book.Description = RtfConverter.ConvertHTMLtoRTF(scanbook.Description);
                    }
                }

                // The whitespace test rejects a TOC made only of spaces or line breaks and also
                // covers the empty case. After that the TOC follows the same RTF rules as the
                // description.
                if (!string.IsNullOrEmpty(scanbook.TOC) && !string.IsNullOrWhiteSpace(scanbook.TOC))
                {
                    if (withParameters)
                    {
                        if (settingsService.Value.IsTOCTransfer)
                        {
                            if (settingsService.Value.IsUpdateMissingData)
                            {
                                if (book.TOC == null)
                                {
                                    book.TOC = RtfConverter.ConvertHTMLtoRTF(scanbook.TOC);
                                }
                                else
                                {
                                    string toc = RtfConverter.ConvertRTFtoText(book.TOC).Replace("e1RlCAZENhFg7ngPa8.", string.Empty).Replace("e1RlCAZENhFg7ngPa8.", string.Empty).Replace("e1RlCAZENhFg7ngPa8.", string.Empty);
                                    if (string.IsNullOrEmpty(toc))
                                    {
                                        book.TOC = RtfConverter.ConvertHTMLtoRTF(scanbook.TOC);
                                    }
                                }
                            }
                            else
                            {
                                book.TOC = RtfConverter.ConvertHTMLtoRTF(scanbook.TOC);
                            }

                        }
                    }
                    else
                    {
                        book.TOC = RtfConverter.ConvertHTMLtoRTF(scanbook.TOC);
                    }
                }

                // Binding fills the book's Format field; the ValidateString(100) result replaces
                // the source value first.
                if (!string.IsNullOrEmpty(scanbook.Binding))
                {
                    scanbook.Binding = scanbook.Binding.ValidateString(100);
                    if (withParameters)
                    {
                        if (settingsService.Value.IsFormatTransfer)
                        {
                            if (settingsService.Value.IsUpdateMissingData)
                            {
                                if (string.IsNullOrEmpty(book.Format))
                                {
                                    book.Format = scanbook.Binding;
                                }
                            }
                            else
                            {
                                book.Format = scanbook.Binding;
                            }

                        }
                    }
                    else
                    {
                        book.Format = scanbook.Binding;
                    }
                }

                // Only text that parses as a short is used, and the stored text is the parsed
                // number. "02" becomes "2", "2nd" is ignored, and "40000" is out of range for
                // short and also ignored.
                if (!string.IsNullOrEmpty(scanbook.Edition))
                {
                    short edition = 0;
                    if (short.TryParse(scanbook.Edition, out edition))
                    {
                        if (withParameters)
                        {
                            if (settingsService.Value.IsEditionTransfer)
                            {
                                if (settingsService.Value.IsUpdateMissingData)
                                {
                                    if (string.IsNullOrEmpty(book.Edition))
                                    {
                                        book.Edition = edition.ToString();
                                    }
                                }
                                else
                                {
                                    book.Edition = edition.ToString();
                                }

                            }
                        }
                        else
                        {
                            book.Edition = edition.ToString();
                        }

                    }
                }

                // The ValidateString(10) result replaces FormatedPrice on the source before it is
                // copied.
                if (!string.IsNullOrEmpty(scanbook.FormatedPrice))
                {


                    scanbook.FormatedPrice = scanbook.FormatedPrice.ValidateString(10);
                    if (withParameters)
                    {
                        if (settingsService.Value.IsPriceTransfer)
                        {
                            if (settingsService.Value.IsUpdateMissingData)
                            {
                                if (string.IsNullOrEmpty(book.Price))
                                {
                                    book.Price = scanbook.FormatedPrice;
                                }
                            }
                            else
                            {
                                book.Price = scanbook.FormatedPrice;
                            }

                        }
                    }
                    else
                    {
                        book.Price = scanbook.FormatedPrice;
                    }

                }

                // Language is copied without consulting withParameters or any setting. When the
                // source has none, it is derived from book.ISBN13, which every caller sets before
                // this method runs.
                if (!string.IsNullOrEmpty(scanbook.Language))
                {
                    scanbook.Language = scanbook.Language.ValidateString(40);
                    book.Language = scanbook.Language;
                }
                else if (!string.IsNullOrEmpty(book.ISBN13))
                {
                    book.Language = Language.GetLanguage(book.ISBN13);
                }

                // A four-character value is read as a year: "1999" becomes "1/1/1999". Parsing
                // uses the current culture, and the rewritten text stays on the source item.
                if (!string.IsNullOrEmpty(scanbook.PublicationDate))
                {
                    DateTime dt = DateTime.Now;
                    if (scanbook.PublicationDate.Length == 4)
                    {
                        scanbook.PublicationDate = string.Format("1/1/{0}", scanbook.PublicationDate);
                    }
                    if (DateTime.TryParse(scanbook.PublicationDate, out dt))
                    {
                        // Dates before SqlDateTime.MinValue, 1 January 1753, are raised to it, so
                        // "1700" parses to 1/1/1700 and is stored as 1/1/1753. The comparison
                        // value is made by formatting SqlDateTime.MinValue as text and parsing it
                        // back.
                        if (dt < DateTime.Parse(SqlDateTime.MinValue.ToString()))
                        {
                            dt = (DateTime)SqlDateTime.MinValue;
                        }
                        if (withParameters)
                        {
                            if (settingsService.Value.IsPubDateTransfer)
                            {
                                if (settingsService.Value.IsUpdateMissingData)
                                {
                                    // Only an unset PublishDate counts as missing; any stored date
                                    // is kept.
                                    if (!book.PublishDate.HasValue)
                                    {
                                        book.PublishDate = dt;
                                    }
                                }
                                else
                                {
                                    book.PublishDate = dt;
                                }

                            }
                        }
                        else
                        {
                            book.PublishDate = dt;
                        }

                    }
                }

                // Weight is cut to its first 100 characters with Substring rather than
                // ValidateString, so a 120-character value keeps characters 0 to 99.
                if (!string.IsNullOrEmpty(scanbook.Weight))
                {
                    if (scanbook.Weight.Length > 100)
                    {
                        scanbook.Weight = scanbook.Weight.Substring(0, 100);
                    }
                    if (withParameters)
                    {
                        if (settingsService.Value.IsWeightTransfer)
                        {
                            if (settingsService.Value.IsUpdateMissingData)
                            {
                                if (string.IsNullOrEmpty(book.Weight))
                                {
                                    book.Weight = scanbook.Weight;
                                }
                            }
                            else
                            {
                                book.Weight = scanbook.Weight;
                            }

                        }
                    }
                    else
                    {
                        book.Weight = scanbook.Weight;
                    }

                }

                // When withParameters is false, dimensions are always attempted, and SetDimension
                // then applies its own missing-data check.
                if (withParameters)
                {
                    if (settingsService.Value.IsDimensionTransfer)
                    {
                        SetDimension(scanbook, book);
                    }
                }
                else
                {
                    SetDimension(scanbook, book);
                }

                // Same pattern for the link; in missing-data mode an empty Link is filled.
                if (!string.IsNullOrEmpty(scanbook.DetailUrl))
                {
                    if (withParameters)
                    {
                        if (settingsService.Value.IsLinkTransfer)
                        {
                            if (settingsService.Value.IsUpdateMissingData)
                            {
                                if (string.IsNullOrEmpty(book.Link))
                                {
                                    book.Link = scanbook.DetailUrl;
                                }
                            }
                            else
                            {
                                book.Link = scanbook.DetailUrl;
                            }

                        }
                    }
                    else
                    {
                        book.Link = scanbook.DetailUrl;
                    }
                }

                // Authors, tags and genres each run in their own Dispatch delegate with their own
                // try block, so a failure in one is logged with the book title and does not stop
                // the others or the validation below. Missing-data mode treats a null or empty
                // Authors collection as missing.
                if (scanbook.Authors.Any())
                {
                    DispatchService.Dispatch(() =>
                    {
                        try
                        {
                            if (withParameters)
                            {
                                if (settingsService.Value.IsAuthorsTransfer)
                                {
                                    if (settingsService.Value.IsUpdateMissingData)
                                    {
                                        if (book.Authors == null || !book.Authors.Any())
                                        {
                                            SetAuthors(scanbook, book);
                                        }
                                    }
                                    else
                                    {
                                        SetAuthors(scanbook, book);
                                    }

                                }
                            }
                            else
                            {
                                SetAuthors(scanbook, book);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Logger.Error(book.Title + System.Environment.NewLine + ex);
                        }

                    });

                }

                // Same structure as authors, gated by IsTagsTransfer; a null or empty Tags
                // collection counts as missing.
                if (scanbook.Tags.Any())
                {
                    DispatchService.Dispatch(() =>
                    {
                        try
                        {
                            if (withParameters)
                            {
                                if (settingsService.Value.IsTagsTransfer)
                                {
                                    if (settingsService.Value.IsUpdateMissingData)
                                    {
                                        if (book.Tags == null || !book.Tags.Any())
                                        {
                                            SetTags(scanbook, book);
                                        }
                                    }
                                    else
                                    {
                                        SetTags(scanbook, book);
                                    }
                                }
                            }
                            else
                            {
                                SetTags(scanbook, book);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Logger.Error(book.Title + System.Environment.NewLine + ex);
                        }

                    });

                }

                // Scan items follow only IsGenreImport and ignore withParameters and the
                // missing-data setting; other sources use the usual pattern with IsGenreTransfer.
                if (scanbook.Genres.Any())
                {
                    DispatchService.Dispatch(() =>
                   {
                       try
                       {
                           if (scanbook is ScanBook)
                           {
                               if (settingsService.Value.IsGenreImport)
                               {
                                   SetGenres(scanbook, book);
                               }
                           }
                           else if (withParameters)
                           {
                               if (settingsService.Value.IsGenreTransfer)
                               {
                                   if (settingsService.Value.IsUpdateMissingData)
                                   {
                                       if (book.Genres == null || !book.Genres.Any())
                                       {
                                           SetGenres(scanbook, book);
                                       }
                                   }
                                   else
                                   {
                                       SetGenres(scanbook, book);
                                   }
                               }
                           }
                           else
                           {
                               SetGenres(scanbook, book);

                           }
                       }
                       catch (Exception ex)
                       {
                           Log.Logger.Error(book.Title + System.Environment.NewLine + ex);
                       }
                   });

                }

                // BookController is fetched from the container on every call. The event fires only
                // when ValidateBook accepts the book for the IsNewBook value passed in.
                var bookController = ApplicationController.Container.GetExportedValue<BookController>();
                if (bookController != null)
                {
                    if (book != null)
                    {
                        if (bookController.ValidateBook(book, IsNewBook))
                        {
                            OnBookConverted(scanbook, book);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // book.Title is included in the log message so the entry names the book being
                // built.
                Log.Logger.Error("e1RlCAZENhFg7ngPa8.rOocsu4f7ewe", book.Title, System.Environment.NewLine, ex);
            }
        }

        /// <summary>
        /// Saves the scan's in-memory FrontCover bitmap as an image file in the cover folder. On
        /// success it points LargeImage at that file and may build a thumb from it. The bitmap
        /// reaches WPF as a BitmapSource through a GDI handle. When CoverFolder is empty nothing is
        /// written, but the bitmap is still disposed, so sbook.FrontCover must not be drawn after
        /// this call.
        /// </summary>
        private void ByteFrontCoverFromScanBook(Book book, ScanBook sbook)
        {
            Bitmap img = sbook.FrontCover;
            if (img != null)
            {
                try
                {
                    if (!string.IsNullOrEmpty((settingsService.Value.CoverFolder)))
                    {
                        // The extension is the lower-case name of the CoverFormat setting, with
                        // one value mapped to another before use.
                        string ext = settingsService.Value.CoverFormat.ToString().ToLower();
                        if (ext == "e1RlCAZENhFg7ngPa8.kibrsuJjJT6F")
                        {
                            ext = "e1RlCAZENhFg7ngPa8.XlA3G9rZJsfAh";
                        }
                        string coverPath = Path.Combine(settingsService.Value.CoverFolder, string.Format("e1RlCAZENhFg7ngPa8.YqLVIAShjchB36T8eF", book.SaveFileName, ext));
                        // GetHbitmap creates a GDI object that the garbage collector does not
                        // free, so the finally block releases it with DeleteObject even when
                        // saving throws.
                        IntPtr ptr = img.GetHbitmap();
                        try
                        {
                            // The WPF work runs in a method of its own, so a host without WPF (tests under
                            // Mono) fails only this step.
                            SaveCover();
                            void SaveCover()
                            {
                            BitmapSource bitmap = Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                            // LargeImage changes only when the save reports success, so a failed
                            // save keeps the previous path.
                            if (ImageHelper.SaveImageToDisk(bitmap, coverPath, string.Format("e1RlCAZENhFg7ngPa8.zEHZnBBzwgyU", ext)))
                            {
                                sbook.LargeImage = coverPath;
                                // An existing thumb is kept; otherwise a new one is made as a JPEG
                                // byte array from the same BitmapSource.
                                if (settingsService.Value.ExtractThumb)
                                {
                                    if (sbook.Thumb == null)
                                    {
                                        sbook.Thumb = bitmap.ConvertImageToByteArray(ImageFormat.Jpeg);
                                    }
                                }
                            }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (Log.Logger != null)
                            {
                                Log.Logger.Error(ex);
                            }
                        }
                        finally
                        {
                            ImageHelper.DeleteObject(ptr);
                        }
                    }
                    // Disposed after the handle work and outside the CoverFolder check, so
                    // disposal happens whether or not a file was written.
                    img.Dispose();
                }
                catch (Exception ex)
                {
                    // Failures in SaveCover are caught above, so this handler covers the rest of
                    // the method, such as GetHbitmap or building the path. The log gets the scan's
                    // FullPath and the exception message.
                    if (Log.Logger != null)
                    {
                        Log.Logger.Error(
                            "e1RlCAZENhFg7ngPa8.McHErwrSaQ5K36NJff",
                            sbook.FullPath,
                            ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Moves an existing cover file named by LargeImage into the cover folder, under a name
        /// built from book.SaveFileName and the format extension, and points LargeImage at the
        /// copy. The original is deleted unless IsUseOPF is on, in which case it stays beside the
        /// copy. An empty LargeImage, or a path where no file exists, does nothing.
        /// </summary>
        private void SaveFrontCoverFile(Book book, ScanBook sbook)
        {
            string oldpath = sbook.LargeImage;
            if (!string.IsNullOrEmpty(oldpath))
            {

                if (File.Exists(oldpath))
                {
                    string ext = settingsService.Value.CoverFormat.ToString().ToLower();
                    if (ext == "e1RlCAZENhFg7ngPa8.VqaeUps3WXpL")
                    {
                        ext = "e1RlCAZENhFg7ngPa8.PeTYC3STeRpP";
                    }
                    string newpath = Path.Combine(settingsService.Value.CoverFolder, string.Format("e1RlCAZENhFg7ngPa8.q7jbOYRQUmY3ZWoNfe", book.SaveFileName, ext));
                    try
                    {
                        // Overwrite is true, so a file already at newpath is replaced. LargeImage
                        // is updated only after the copy succeeds, and the catch block relies on
                        // that to tell a failed copy from a failed delete.
                        File.Copy(oldpath, newpath, true);
                        sbook.LargeImage = newpath;
                        if (!settingsService.Value.IsUseOPF)
                        {
                            File.Delete(oldpath);
                        }

                    }
                    catch (Exception ex)
                    {
                        Log.Logger.Error(ex);
                        // If the copy fails, the source file is kept, since LargeImage still points
                        // at it. If only the delete failed, it is tried once more; a failure
                        // during that delete is logged and does not stop the conversion.
                        if (sbook.LargeImage == newpath && File.Exists(oldpath))
                        {
                            try
                            {
                                File.Delete(oldpath);
                            }
                            catch (Exception e)
                            {
                                Log.Logger.Error(e);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static, so it resolves the settings service itself instead of using the lazy field.
        /// Length, Height and Width are each parsed as a double and copied; when both
        /// IsDimensionTransfer and IsUpdateMissingData are on, only a null or non-positive target
        /// is filled. That check ignores withParameters, so calls with withParameters false also
        /// keep existing dimensions when both settings are on. Example: Length "20.5" with
        /// book.Lenght 0 gives 20.5; a book.Lenght of 18 stays 18 in missing-data mode.
        /// </summary>
        private static void SetDimension(TBaseBookInfo scanbook, Book book)
        {
            IUserSettingsService settingsService = ApplicationController.Container.GetExportedValue<IUserSettingsService>();
            // val is shared by all three dimensions; each TryParse overwrites it before it is
            // used.
            double val;
            if (!string.IsNullOrEmpty(scanbook.Length) && double.TryParse(scanbook.Length, out val))
            {
                if (settingsService.IsDimensionTransfer && settingsService.IsUpdateMissingData)
                {
                    if (book.Lenght <= 0 || book.Lenght == null)
                    {
                        book.Lenght = val;
                    }
                }
                else
                {
                    book.Lenght = val;
                }
            }
            if (!string.IsNullOrEmpty(scanbook.Height) && double.TryParse(scanbook.Height, out val))
            {
                if (settingsService.IsDimensionTransfer && settingsService.IsUpdateMissingData)
                {
                    if (book.Height <= 0 || book.Height == null)
                    {
                        book.Height = val;
                    }
                }
                else
                {
                    book.Height = val;
                }
            }
            if (!string.IsNullOrEmpty(scanbook.Width) && double.TryParse(scanbook.Width, out val))
            {
                if (settingsService.IsDimensionTransfer && settingsService.IsUpdateMissingData)
                {
                    if (book.Width <= 0 || book.Width == null)
                    {
                        book.Width = val;
                    }
                }
                else
                {
                    book.Width = val;
                }
            }
        }

        /// <summary>
        /// Storing the back cover is left to LogicalDriveController, as the front cover is in
        /// SetFrontLocation.
        /// </summary>
        private void SetBackCoverLocation(TBaseBookInfo scanbook, Book book)
        {
            logicalDriveController.Value.SetBackCoverLocation(book, scanbook.BackImage);
        }

        private void SetFrontLocation(TBaseBookInfo scanbook, Book book)
        {
            logicalDriveController.Value.SetFrontCoverLocation(book, scanbook.LargeImage);
        }

        /// <summary>
        /// Processes each non-blank genre name. A stored genre with the same name, ignoring case,
        /// is attached. Otherwise, a name containing the marker string becomes a parent chain
        /// through SplitGenre, and the last genre in the chain is attached; any other name becomes
        /// a new Genre. Example: a stored "Fantasy" and a source "fantasy" attach "Fantasy" without
        /// creating a second entry.
        /// </summary>
        private void SetGenres(TBaseBookInfo scanbook, Book book)
        {
            foreach (var g in scanbook.Genres)
            {
                string genre = g.Trim();
                if (!string.IsNullOrEmpty(genre))
                {
                    genre = genre.ValidateString(100);
                    // The query is deferred, so Any and FirstOrDefault each enumerate Genres
                    // again.
                    IEnumerable<Genre> genres = entityService.Value.Genres.Where(p => string.Compare(p.Name, genre, StringComparison.OrdinalIgnoreCase) == 0);
                    if (!genres.Any())
                    {
                        if (genre.Contains("e1RlCAZENhFg7ngPa8.NE1wGBiyDLLILZxXpS"))
                        {
                            // A marked name that yields fewer than two non-empty parts gives null,
                            // and nothing is attached for it.
                            Genre parentgenre = SplitGenre(genre);
                            if (parentgenre != null)
                            {
                                // The Contains checks prevent duplicates only in the two creation
                                // branches; the existing-genre branch below adds without a check.
                                if (!book.Genres.Contains(parentgenre))
                                {
                                    BookController.AddGenre(parentgenre, book, false);
                                }
                            }
                        }
                        else
                        {
                            Genre newgen = new Genre() { Name = genre };

                            if (string.IsNullOrEmpty(newgen.Validate()))
                            {
                                // The new genre is added to the store through
                                // DispatchService.Dispatch and attached to the book right after. A
                                // name that fails Validate is logged and is neither stored nor
                                // attached.
                                DispatchService.Dispatch(() => { entityService.Value.Genres.Add(newgen); });

                                if (!book.Genres.Contains(newgen))
                                {
                                    BookController.AddGenre(newgen, book, false);
                                }
                            }
                            else
                            {
                                Log.Logger.Error(string.Format("e1RlCAZENhFg7ngPa8.E0oiGpXaZCwhw7", genre));
                            }
                        }
                    }
                    else
                    {
                        BookController.AddGenre(genres.FirstOrDefault(), book, false);
                    }
                }
            }
        }

        /// <summary>
        /// Splits the name into parts and saves them as a chain in which each new part gets the
        /// previous one as parent, then returns the last. Example: parts "A", "B", "C" with none
        /// stored saves A without a parent, B under A and C under B, and returns C. A part already
        /// in the store is reused as it is and its parent is not changed. Fewer than two parts
        /// returns null.
        /// </summary>
        private Genre SplitGenre(string genre)
        {
            string[] genres = genre.Split(new char[] { Convert.ToChar("e1RlCAZENhFg7ngPa8.WLPq9M0bVIFXn5gS27") }, StringSplitOptions.RemoveEmptyEntries);
            if (genres.Count() > 1)
            {
                Genre parentgenre = null;
                // Blank parts are skipped; the untrimmed part goes to SaveGenre, which trims it.
                foreach (var g in genres.Where(s => !string.IsNullOrEmpty(s.Trim())))
                {
                    parentgenre = SaveGenre(g, parentgenre);
                }
                return parentgenre;
            }
            return null;
        }

        /// <summary>
        /// Returns the stored genre with the same name, ignoring case, when one exists. Otherwise
        /// it validates a new genre and, if it is valid, gives it parentgenre and adds it to the
        /// store directly, not through Dispatch. An invalid genre is logged but still returned,
        /// unsaved and without a parent, so it can become the parent of the next part or be
        /// attached by SetGenres.
        /// </summary>
        private Genre SaveGenre(string genre, Genre parentgenre)
        {
            // Trim is applied to the ValidateString result, so the stored name has no outer
            // spaces.
            genre = genre.ValidateString(100).Trim();
            Genre gen;
            gen = entityService.Value.Genres.Where(g => string.Compare(genre, g.Name, StringComparison.OrdinalIgnoreCase) == 0).FirstOrDefault();
            if (gen != null)
            {
                return gen;
            }

            Genre newgen = new Genre() { Name = genre };
            IDataErrorInfo info = newgen;
            string msg = info.Validate();
            if (string.IsNullOrEmpty(msg))
            {
                if (parentgenre != null)
                {
                    newgen.ParentGenre = parentgenre;
                }
                entityService.Value.Genres.Add(newgen);
            }
            else
            {
                Log.Logger.Error(string.Format("e1RlCAZENhFg7ngPa8.mSi9YN0nBJGzB5VFT5", genre));
            }

            return newgen;
        }

        /// <summary>
        /// Uses the same lookup-or-create pattern as genres, but tags go to the store and to the
        /// book directly, with no Contains check. Source tags "Fiction" and "fiction" therefore
        /// create one tag and call book.Tags.Add twice, the second time with the stored match.
        /// </summary>
        private void SetTags(TBaseBookInfo scanbook, Book book)
        {
            foreach (var t in scanbook.Tags)
            {
                string tagname = t.Trim();
                if (!string.IsNullOrEmpty(tagname))
                {
                    tagname = tagname.ValidateString(100);
                    IEnumerable<Tag> tags = entityService.Value.Tags.Where(p => string.Compare(p.Name, tagname, StringComparison.OrdinalIgnoreCase) == 0);
                    if (!tags.Any())
                    {
                        Tag tag = new Tag() { Name = tagname };
                        IDataErrorInfo info = tag;
                        string msg = info.Validate();
                        if (string.IsNullOrEmpty(msg))
                        {
                            entityService.Value.Tags.Add(tag);
                            book.Tags.Add(tag);
                        }
                        else
                        {
                            Log.Logger.Error(string.Format("e1RlCAZENhFg7ngPa8.z0SuyKa91c78wG9t5P", tagname));
                        }
                    }
                    else
                    {
                        book.Tags.Add(tags.FirstOrDefault());
                    }

                }
            }
        }

        /// <summary>
        /// Sets one series: a stored series with the same name, ignoring case, is reused; otherwise
        /// a new one is created, validated and stored. An invalid name is logged and book.Series
        /// keeps its value. A name of only spaces trims to empty and changes nothing.
        /// </summary>
        private void SetSeries(TBaseBookInfo scanbook, Book book)
        {
            string series = scanbook.Series.Trim();
            if (!string.IsNullOrEmpty(series))
            {
                series = series.ValidateString(100);
                IEnumerable<Series> seriess = entityService.Value.Seriess.Where(p => string.Compare(p.Name, series, StringComparison.OrdinalIgnoreCase) == 0);
                if (!seriess.Any())
                {
                    Series serie = new Series() { Name = series };
                    IDataErrorInfo info = serie;
                    string msg = info.Validate();
                    if (string.IsNullOrEmpty(msg))
                    {
                        entityService.Value.Seriess.Add(serie);
                        book.Series = serie;
                    }
                    else
                    {
                        Log.Logger.Error(string.Format("e1RlCAZENhFg7ngPa8.fwbbXDdKP2xix5F0OO", series));
                    }
                }
                else
                {
                    book.Series = seriess.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Follows the same rules as SetSeries, applied to the publisher.
        /// </summary>
        private void SetPublisher(TBaseBookInfo scanbook, Book book)
        {
            string publisher = scanbook.Publisher.Trim();
            if (!string.IsNullOrEmpty(publisher))
            {
                publisher = publisher.ValidateString(100);
                IEnumerable<Publisher> publishers = entityService.Value.Publishers.Where(p => string.Compare(p.Name, publisher, StringComparison.OrdinalIgnoreCase) == 0);
                if (!publishers.Any())
                {
                    Publisher pub = new Publisher() { Name = publisher };
                    IDataErrorInfo info = pub;
                    string msg = info.Validate();
                    if (string.IsNullOrEmpty(msg))
                    {
                        entityService.Value.Publishers.Add(pub);
                        book.Publisher = pub;
                    }
                    else
                    {
                        Log.Logger.Error(string.Format("e1RlCAZENhFg7ngPa8.E0w0tSL68NTQqJËkqÎÞ", publisher));
                    }
                }
                else
                {
                    book.Publisher = publishers.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Replaces the book's authors. The collection is cleared first, so a source author that is
        /// empty or invalid is simply absent afterwards rather than leaving an old entry. Names
        /// without the marker string are reordered by AuthorViseVersa before lookup. A newly
        /// created author takes the source image; an existing one keeps its own.
        /// </summary>
        private void SetAuthors(TBaseBookInfo scanbook, Book book)
        {
            // Because clearing happens before the loop, an exception partway through leaves only
            // the authors added so far; the dispatch block in BaseBookInfoConvert logs it.
            book.Authors.Clear();
            foreach (var a in scanbook.Authors)
            {
                if (!string.IsNullOrEmpty(a.Name))
                {
                    string authorname = a.Name.ValidateString(100);
                    if (!authorname.Contains("e1RlCAZENhFg7ngPa8.fhdSJth4UUCNÈ7mSl9"))
                    {
                        authorname = AuthorViseVersa(authorname);
                    }
                    // Lookup uses the possibly reordered name, so a stored author matches only in
                    // that form, ignoring case.
                    var authors = entityService.Value.Authors.Where(p => string.Compare(p.Name, authorname, StringComparison.OrdinalIgnoreCase) == 0);
                    if (!authors.Any())
                    {
                        Author auth = new Author { Name = authorname };
                        if (a.Image != null)
                        {
                            auth.Image = a.Image;
                        }

                        IDataErrorInfo info = auth;
                        string msg = info.Validate();
                        if (string.IsNullOrEmpty(msg))
                        {
                            entityService.Value.Authors.Add(auth);
                            BookController.AddAuthor(auth, book, false);
                        }
                        else
                        {
                            Log.Logger.Error(string.Format("e1RlCAZENhFg7ngPa8.VpHPKqbFVzÞ9AiI2qsÒ", authorname));
                        }
                    }
                    else
                    {
                        BookController.AddAuthor(authors.FirstOrDefault(), book, false);
                    }
                }
            }
        }

        /// <summary>
        /// Reorders a name by placing its last and first parts into a fixed format, then trimming
        /// one character from both ends of the result. The first marker found decides the split:
        /// periods for the first, spaces for the second. With neither marker, or fewer than two
        /// parts, the trimmed input is returned. Middle parts are dropped: splitting "A B C" on
        /// spaces uses only "C" and "A".
        /// </summary>
        public string AuthorViseVersa(string author)
        {
            author = author.Trim();
            if (!string.IsNullOrEmpty(author))
            {
                string[] parts = null;
                if (author.IndexOf("e1RlCAZENhFg7ngPa8.JM39x0nnoOtf") != -1)
                {
                    // RemoveEmptyEntries drops empty pieces, so repeated separators do not produce
                    // empty parts.
                    parts = author.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                }
                else if (author.IndexOf("e1RlCAZENhFg7ngPa8.TkoWsdQ1v7ob") != -1)
                {
                    parts = author.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                }

                if (parts != null)
                {
                    if (parts.Length >= 2)
                    {
                        author = string.Format("e1RlCAZENhFg7ngPa8.B8XoWC0LNmVE", parts[parts.Length - 1].Trim(), parts[0].Trim());
                        author = author.Trim(Convert.ToChar("e1RlCAZENhFg7ngPa8.QRGy7hlZ9cP7MuXf"));
                    }
                }

            }

            return author;
        }
    }
}
