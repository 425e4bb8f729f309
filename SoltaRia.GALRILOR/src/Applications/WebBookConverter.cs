/*
 * Copies book data fetched from the web (a WebBook) onto a Book entity, one field at a time, with
 * each field switched on or off by its own SettingsService flag. A public Convert overload either
 * creates a new Book through the books repository or takes an existing one, runs
 * ConvertWebBookToBook, and then hands the thumbnail, description and table of contents to
 * BookManager.SetBookFull. Those three values are not written to the book during conversion: they
 * are staged in the converter's own fields and reach the book only through SetBookFull, so
 * conversion has to run before that call. When IsUpdateMissingData is on, a field is filled only
 * where the book's value counts as empty; otherwise the web value overwrites it.
 */
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.RTF;
using SoltaRia.GALRILOR.Applications.Repository;
using SoltaRia.GALRILOR.Domain;
using SoltaRia.GALRILOR.Resources;
using SoltaRia.Common;
using NLog;
using System;
using System.IO;
using System.Linq;

namespace SoltaRia.GALRILOR.Applications
{
    /// <summary>
    /// The staged Thumb, Description and TOC live on the instance between conversion and
    /// SetBookFull, so two conversions running at once on one instance would share and overwrite
    /// each other's staged values.
    /// </summary>
    public class WebBookConverter : BaseBookConverter
    {
        /// <summary>
        /// Creates a fresh Book through the repository and fills it via the two-argument overload,
        /// which already applies the staged Thumb, Description and TOC; SetBookFull is then called
        /// again with those same values before the book is returned.
        /// </summary>
        public Book Convert(WebBook webBook)
        {
            Book book = EntityService.BooksRepository.Create();
            Convert(webBook, book);

            var manager = new BookManager(book);
            manager.SetBookFull(Thumb, Description, TOC);

            return book;
        }

        /// <summary>
        /// Converts into the caller's existing book. The conversion step resets the staged fields
        /// from this book first, so any Thumb, Description or TOC assigned on the converter
        /// beforehand is replaced before SetBookFull reads them.
        /// </summary>
        public Book Convert(WebBook webBook, Book book)
        {
            ConvertWebBookToBook(webBook, book);

            var manager = new BookManager(book);
            manager.SetBookFull(Thumb, Description, TOC);
            return book;
        }

        /// <summary>
        /// Staging fields, reset from the target book on every conversion and read through the
        /// properties below when SetBookFull is called; description and TOC hold RTF text.
        /// </summary>
        byte[] _thumb = null;
		private string _description = null;
		private string _toc = null;
				public byte[] Thumb
        {
            get { return _thumb; }
            set { _thumb = value; }
        }

        public string TOC
        {
            get { return _toc; }
            set { _toc = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// Works through the fields in a fixed order, each guarded by its own SettingsService flag.
        /// Most guards also require a non-empty web value, but title, covers, description, TOC and
        /// publish date are passed on without that check. Returns the same book instance it was
        /// given.
        /// </summary>
        private Book ConvertWebBookToBook(WebBook webBook, Book book)
        {
            BookManager bookManager = new BookManager(book);

            if (SettingsService.IsTitleTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    // A title equal to the Strings.NewBook resource text counts as missing, along
                    // with null or empty, so a book still carrying the default new-book title
                    // receives the web title.
                    if (String.IsNullOrEmpty(book.Title) || book.Title == Strings.NewBook)
                    {
                        bookManager.SetTitle(webBook.Title);
                    }
                }
                else
                {
                    bookManager.SetTitle(webBook.Title);
                }
            }

            if (SettingsService.IsFrontCoverTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (String.IsNullOrEmpty(book.FrontCover))
                    {
                        bookManager.DownloadOrSetFrontCover(webBook);
                    }
                }
                else
                {
                    bookManager.DownloadOrSetFrontCover(webBook);
                }
                
            }

            if (SettingsService.IsBackCoverTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (String.IsNullOrEmpty(book.BackCover))
                    {
                        bookManager.DownloadOrSetBackCover(webBook);
                    }
                }
                else
                {
                    bookManager.DownloadOrSetBackCover(webBook);
                }
            }

            if (SettingsService.IsISBN13Transfer && !String.IsNullOrEmpty(webBook.ISBN13))
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (String.IsNullOrEmpty(book.ISBN13))
                    {
                        bookManager.SetISBN13(webBook.ISBN13);
                    }
                }
                else
                {
                    bookManager.SetISBN13(webBook.ISBN13);
                }
            }

            // Runs after the title step whether or not a title was transferred, so it splits
            // whatever title the book now has at SettingsService.SplitChar.
            if (SettingsService.IsSplitTitle)
            {
                bookManager.SplitTitle(SettingsService.SplitChar);
            }

            // Authors count as missing only when the book's collection is null or empty; the web
            // side must have at least one author before anything is done.
            if (webBook.BaseAuthors.Any() && SettingsService.IsAuthorsTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (book.Authors == null || !book.Authors.Any())
                    {
                        bookManager.AddAuthors(webBook.BaseAuthors);
                    }
                }
                else
                {
                    bookManager.AddAuthors(webBook.BaseAuthors);
                }
            }

            if (!String.IsNullOrEmpty(webBook.Publisher) && SettingsService.IsPublisherTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    // Publisher and series are entity references, so missing means null rather
                    // than an empty name; the web publisher image travels along with the name.
                    if (book.Publisher == null)
                    {
                        bookManager.SetPublisherByName(webBook.Publisher, webBook.PublisherImage);
                    }
                }
                else
                {
                    bookManager.SetPublisherByName(webBook.Publisher, webBook.PublisherImage);
                }
            }

            if (!String.IsNullOrEmpty(webBook.Series) && SettingsService.IsSeriesTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (book.Series == null)
                    {
                        bookManager.SetSeriesByName(webBook.Series);
                    }
                }
                else
                {
                    bookManager.SetSeriesByName(webBook.Series);
                }
            }

            // Pages is numeric on the book and compared against zero, so a count of 0 or below is
            // treated as missing; the web side stays a string and SetPages receives it unparsed.
            if (!String.IsNullOrEmpty(webBook.NumberOfPagesString) && SettingsService.IsPagesTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (book.Pages <= 0)
                    {
                        bookManager.SetPages(webBook.NumberOfPagesString);
                    }
                }
                else
                {
                    bookManager.SetPages(webBook.NumberOfPagesString);
                }
            }

            if (!String.IsNullOrEmpty(webBook.Rating) && SettingsService.IsRatingTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    // Rating counts as missing when null or not positive: under
                    // IsUpdateMissingData a stored 0 is replaced, while a stored 3 is kept.
                    if (book.Rating == null || book.Rating <= 0)
                    {
                        bookManager.SetRating(webBook.Rating);
                    }
                }
                else
                {
                    bookManager.SetRating(webBook.Rating);
                }
            }

            // The staging field starts from the book's current thumbnail, so when the transfer is
            // off or skipped, SetBookFull gets the book's own image back. Missing here means null
            // only; an empty byte array is kept.
            _thumb = book.Thumb;
            if (webBook.ThumbBytes != null && SettingsService.IsThumbTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (book.Thumb == null)
                    {
                        Thumb = webBook.ThumbBytes;
                    }
                }
                else
                {
                    Thumb = webBook.ThumbBytes;
                }
            }

            // The description is staged as RTF, converted from the web HTML with ConvertHTMLtoRTF;
            // when the transfer is off, the book's existing description is staged unchanged.
            _description = book.Description;
            if (SettingsService.IsDescriptionTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
	                // Existing RTF counts as missing if it is null, or if converting it to plain
	                // text and cleaning it leaves only whitespace, so an RTF document with
	                // formatting but no visible text is replaced by the web description.
	                if (_description == null)
	                {
		                _description = RtfConverter.ConvertHTMLtoRTF(webBook.Description);
	                }
	                else if (string.IsNullOrWhiteSpace(SoltaRia.Common.Helper.Clean(RtfConverter.ConvertRTFtoText(_description))))
					{
						_description = RtfConverter.ConvertHTMLtoRTF(webBook.Description);
					}
	            }
                else
                {
                    _description = RtfConverter.ConvertHTMLtoRTF(webBook.Description);
                }
            }

            // Same staging and emptiness test as the description, except that the checks read
            // book.TOC directly; they agree with _toc because it was just copied from it.
            _toc = book.TOC;
            if (SettingsService.IsTOCTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (book.TOC == null)
                    {
	                    _toc = RtfConverter.ConvertHTMLtoRTF(webBook.TOC);
                    }
                    else if (String.IsNullOrWhiteSpace(SoltaRia.Common.Helper.Clean(RtfConverter.ConvertRTFtoText(book.TOC))))
					{
						_toc = RtfConverter.ConvertHTMLtoRTF(webBook.TOC);
					}
                }
                else
                {
                    _toc = RtfConverter.ConvertHTMLtoRTF(webBook.TOC);
                }
            }

            if (!String.IsNullOrEmpty(webBook.Format) && SettingsService.IsFormatTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (String.IsNullOrEmpty(book.Format))
                    {
                        bookManager.SetFormat(webBook.Format);
                    }
                }
                else
                {
                    bookManager.SetFormat(webBook.Format);
                }
            }

            if (!String.IsNullOrEmpty(webBook.Edition) && SettingsService.IsEditionTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (String.IsNullOrEmpty(book.Edition))
                    {
                        bookManager.SetEdition(webBook.Edition);
                    }
                }
                else
                {
                    bookManager.SetEdition(webBook.Edition);
                }
            }

            // The web side supplies an already formatted price string and the book's Price is
            // text, so missing means null or empty.
            if (!String.IsNullOrEmpty(webBook.FormatedPrice) && SettingsService.IsPriceTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (String.IsNullOrEmpty(book.Price))
                    {
                        bookManager.SetPrice(webBook.FormatedPrice);
                    }
                }
                else
                {
                    bookManager.SetPrice(webBook.FormatedPrice);
                }
            }

            // Language is set on every conversion, with no transfer switch and no missing-data
            // check.
            bookManager.SetLanguage(webBook.Language);

            // The web publish date is passed without an emptiness check; the book side counts as
            // missing only when PublishDate is null.
            if (SettingsService.IsPubDateTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (book.PublishDate == null)
                    {
                        bookManager.SetPublishDate(webBook.PublishedDate);
                    }
                }
                else
                {
                    bookManager.SetPublishDate(webBook.PublishedDate);
                }
            }

            if (!String.IsNullOrEmpty(webBook.Weight) && SettingsService.IsWeightTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (String.IsNullOrEmpty(book.Weight))
                    {
                        bookManager.SetWeight(webBook.Weight);
                    }
                }
                else
                {
                    bookManager.SetWeight(webBook.Weight);
                }
            }

            // Length, height and width are handled in SetDimension, which applies its own
            // missing-data check to each measurement.
            if (SettingsService.IsDimensionTransfer)
            {
                SetDimension(webBook, book);
            }

            // The link and the catalogue identifiers below are assigned straight onto the book
            // instead of through BookManager.
            if (!String.IsNullOrEmpty(webBook.DetailUrl) && SettingsService.IsLinkTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (String.IsNullOrEmpty(book.Link))
                    {
                        book.Link = webBook.DetailUrl;
                    }
                }
                else
                {
                    book.Link = webBook.DetailUrl;
                }
            }

            if (!String.IsNullOrEmpty(webBook.LCCN) && SettingsService.IsLCCNTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (String.IsNullOrEmpty(book.LCCN))
                    {
                        book.LCCN = webBook.LCCN;
                    }
                }
                else
                {
                    book.LCCN = webBook.LCCN;
                }
            }

            if (!String.IsNullOrEmpty(webBook.ASIN) && SettingsService.IsASINTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (String.IsNullOrEmpty(book.ASIN))
                    {
                        book.ASIN = webBook.ASIN;
                    }
                }
                else
                {
                    book.ASIN = webBook.ASIN;
                }
            }

            if (!String.IsNullOrEmpty(webBook.GoogleID) && SettingsService.IsGoogleIDTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (String.IsNullOrEmpty(book.GoogleID))
                    {
                        book.GoogleID = webBook.GoogleID;
                    }
                }
                else
                {
                    book.GoogleID = webBook.GoogleID;
                }
            }

            if (!String.IsNullOrEmpty(webBook.LcCall) && SettingsService.IsLCCallTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (String.IsNullOrEmpty(book.LcCall))
                    {
                        book.LcCall = webBook.LcCall;
                    }
                }
                else
                {
                    book.LcCall = webBook.LcCall;
                }
            }

            if (!String.IsNullOrEmpty(webBook.Dewey) && SettingsService.IsDeweyTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (String.IsNullOrEmpty(book.Dewey))
                    {
                        book.Dewey = webBook.Dewey;
                    } 
                }
                else
                {
                    book.Dewey = webBook.Dewey;
                } 
            }

            // Tags are deduplicated with Distinct before AddTags, so a tag listed twice on the web
            // side is passed once; genres are passed as they come.
            if (webBook.Tags.Any() && SettingsService.IsTagsTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (book.Tags == null || !book.Tags.Any())
                    {
                        bookManager.AddTags(webBook.Tags.Distinct());
                    }
                }
                else
                {
                    bookManager.AddTags(webBook.Tags.Distinct());
                }
            }

            if (webBook.Genres.Any() && SettingsService.IsGenreTransfer)
            {
                if (SettingsService.IsUpdateMissingData)
                {
                    if (book.Genres == null || !book.Genres.Any())
                    {
                        bookManager.AddGenres(webBook.Genres);
                    }
                }
                else
                {
                    bookManager.AddGenres(webBook.Genres);
                }
            }

            // Validation runs last, after every field has been set, with the flag true; the staged
            // Thumb, Description and TOC have not been applied to the book at this point.
            BookController.ValidateBook(book, true);

            return book;
        }
		
		/// <summary>
		/// Parses each web measurement with double.TryParse under the current culture; a value that
		/// is empty or does not parse leaves the book's measurement untouched. For example, with
		/// IsUpdateMissingData on, a stored Height of 0 and a web Height of "20" gives 20, while a
		/// stored Height of 15 stays 15.
		/// </summary>
		private void SetDimension(WebBook webBook, Book book)
        {
            double length;
            if (!string.IsNullOrEmpty(webBook.Length) && double.TryParse(webBook.Length, out length))
            {
                // An existing value is kept only when dimension transfer and update-missing are
                // both on and the stored value is positive; in every other case the parsed value
                // overwrites it, including a stored 0.
                if (!(SettingsService.IsDimensionTransfer && SettingsService.IsUpdateMissingData && book.Lenght > 0))
                {
                    book.Lenght = length;
                }
            }

            double height;
            if (!string.IsNullOrEmpty(webBook.Height) && double.TryParse(webBook.Height, out height))
            {
                if (!(SettingsService.IsDimensionTransfer && SettingsService.IsUpdateMissingData && book.Height > 0))
                {
                    book.Height = height;
                }
            }

            double width;
            if (!string.IsNullOrEmpty(webBook.Width) && double.TryParse(webBook.Width, out width))
            {
                if (!(SettingsService.IsDimensionTransfer && SettingsService.IsUpdateMissingData && book.Width > 0))
                {
                    book.Width = width;
                }
            }
        }
    }
}
