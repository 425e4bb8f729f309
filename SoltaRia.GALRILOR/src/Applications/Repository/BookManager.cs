/*
 * Builds up or changes one Book. Field setters normalize text such as ISBNs, page counts, ratings
 * and dates. Link methods resolve publishers, series, authors, genres and tags through the entity
 * service's repositories, create missing ones by name, and add each one to the book's collections
 * only once. Cover methods take local paths as they are or download web images into the cover
 * folder. Static helpers create BookFile records, or move them, on the drive found from the path
 * root, and Save hands persisting to the entity controller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Domain;

namespace SoltaRia.GALRILOR.Applications.Repository
{
    /// <summary>
    /// Fills one book. Authors, genres, tags, publishers, series and drives given by name are
    /// taken from the library, or added to it when it has none of that name.
    /// </summary>
    public class BookManager
    {
        /// <summary>
        /// The service is resolved whenever an instance is built, with either constructor, because
        /// field initializers run before the constructor body.
        /// </summary>
        private readonly IEntityService entityService = ApplicationController.Container.GetExportedValue<IEntityService>();

        public BookManager(Book book)
        {
            Book = book;
        }

        /// <summary>
        /// A new book (not yet in the library) with the title.
        /// </summary>
        public BookManager(string title)
        {
            // BooksRepository.Create does not add the book to the library, so a caller must add
            // it, for example with BooksRepository.Add, when it should be kept.
            Book = entityService.BooksRepository.Create();
            SetTitle(title);
        }

        public Book Book { get; }

        #region Fields

        public void SetTitle(string title) => Book.Title = title;
        public void SetSubTitle(string subTitle) => Book.SubTitle = subTitle;
        /// <summary>
        /// Only hyphens and spaces are removed: "978-0-13-235088-4" becomes "9780132350884". Other
        /// characters stay, and null stays null.
        /// </summary>
        public void SetISBN10(string isbn10) => Book.ISBN10 = Digits(isbn10);
        public void SetISBN13(string isbn13) => Book.ISBN13 = Digits(isbn13);
        public void SetASIN(string asin) => Book.ASIN = asin;
        public void SetGoogleID(string googleId) => Book.GoogleID = googleId;
        public void SetLCCN(string lccn) => Book.LCCN = lccn;
        public void SetLcCall(string lcCall) => Book.LcCall = lcCall;
        public void SetDewey(string dewey) => Book.Dewey = dewey;
        public void SetFormat(string format) => Book.Format = format;
        public void SetEdition(string edition) => Book.Edition = edition;
        public void SetLanguage(string language) => Book.Language = language;
        public void SetWeight(string weight) => Book.Weight = weight;
        public void SetPrice(string price) => Book.Price = price;
        public void SetLink(string link) => Book.Link = link;
        public void SetDescription(string description) => Book.Description = description;
        public void SetCustom1(string value) => Book.Custom1 = value;
        public void SetCustom2(string value) => Book.Custom2 = value;
        public void SetCustom3(string value) => Book.Custom3 = value;
        public void SetCustom4(string value) => Book.Custom4 = value;
        public void SetCustom5(string value) => Book.Custom5 = value;
        public void SetHeight(double height) => Book.Height = height;
        public void SetWidth(double width) => Book.Width = width;
        public void SetLenght(double lenght) => Book.Lenght = lenght;
        public void SetVolume(int volume) => Book.Volume = volume;
        /// <summary>
        /// Math.Round rounds halves to even, so 2.5 gives issue 2 and 3.5 gives issue 4.
        /// </summary>
        public void SetSeriesNumber(double number) => Book.IssueNumber = (int)Math.Round(number);
        public void SetDateAdd(DateTime date) => Book.DateAdd = date;
        public void SetPublishDate(DateTime date) => Book.PublishDate = date;
        /// <summary>
        /// A missing year, month or day is stored as 0.
        /// </summary>
        public void SetYear(int? year) => Book.Year = year ?? 0;
        public void SetMonth(int? month) => Book.Month = month ?? 0;
        public void SetDay(int? day) => Book.Day = day ?? 0;
        public void SetRating(short rating) => Book.Rating = rating;
        /// <summary>
        /// Null clears the rating. Any other value is rounded halves-to-even, so 4.5 gives 4.
        /// </summary>
        public void SetRating(double? rating) => Book.Rating = rating.HasValue ? (short?)Math.Round(rating.Value) : null;

        /// <summary>
        /// A rating written as a number; anything else leaves the rating as it is.
        /// </summary>
        public void SetRating(string rating)
        {
            // Parsing uses the invariant culture with no thousands separator, so "4.5" gives 4,
            // while "4,5" fails and changes nothing.
            if (double.TryParse(rating, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            {
                SetRating(value);
            }
        }

        /// <summary>
        /// The first number in the text ("352 pages" gives 352); none leaves the pages as they are.
        /// </summary>
        public void SetPages(string pages)
        {
            // Null reads as empty, and "ix, 352 p." gives 352. A number too large for int fails
            // TryParse and leaves the pages as they are.
            var match = Regex.Match(pages ?? string.Empty, @"\d+");
            if (match.Success && int.TryParse(match.Value, out var value))
            {
                Book.Pages = value;
            }
        }

        /// <summary>
        /// A year alone ("1965") sets only the year; another text is read as a date. Text that is
        /// no date leaves the date as it is.
        /// </summary>
        public void SetPublishDate(string date)
        {
            date = date?.Trim();
            if (Regex.IsMatch(date ?? string.Empty, @"^\d{4}$"))
            {
                // The full date is cleared so that it cannot disagree with the year. Month and day
                // are left as they were.
                Book.PublishDate = null;
                Book.Year = int.Parse(date);
            }
            else if (DateTime.TryParse(date, CultureInfo.CurrentCulture, DateTimeStyles.None, out var value)
                     || DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                // The current culture is tried before the invariant one, so "03/04/2001" is read
                // in the user's order and an ISO date works everywhere. Null or blank text matches
                // neither and keeps the date.
                Book.PublishDate = value;
            }
        }

        /// <summary>
        /// All three values are overwritten, nulls included.
        /// </summary>
        public void SetBookFull(byte[] thumb, string description, string toc)
        {
            Book.Thumb = thumb;
            Book.Description = description;
            Book.TOC = toc;
        }

        /// <summary>
        /// Splits the title at the first of the given characters: the rest becomes the subtitle.
        /// </summary>
        public void SplitTitle(string chars)
        {
            var index = string.IsNullOrEmpty(chars) || Book.Title == null ? -1 : Book.Title.IndexOfAny(chars.ToCharArray());
            // A separator that is missing, or found at the first character, gives no split, so the
            // title is never emptied. With ":" the title "Dune: Messiah" becomes "Dune" with the
            // subtitle "Messiah". A null title or empty chars change nothing.
            if (index <= 0)
            {
                return;
            }
            Book.SubTitle = Book.Title.Substring(index + 1).Trim();
            Book.Title = Book.Title.Substring(0, index).Trim();
        }

        #endregion

        #region Covers

        public void SetFrontCoverLocation(string path)
        {
            // An empty path keeps the current location instead of clearing it.
            if (!string.IsNullOrEmpty(path))
            {
                Book.SetFrontCoverLocation(path);
            }
        }

        public void SetBackCoverLocation(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                Book.SetBackCoverLocation(path);
            }
        }

        /// <summary>
        /// The thumb made from the front cover file, when there is one.
        /// </summary>
        public void SetThumbFromFront()
        {
            // The front cover has to be set first, for example by SetFrontCoverLocation or
            // DownloadOrSetFrontCover. Without a file on disk the thumb is left as it is, and the
            // height comes from the user settings.
            var path = Book.FrontCoverLocation;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return;
            }
            using (var stream = File.OpenRead(path))
            {
                Book.Thumb = ImageHelper.DecodeThumb(stream, ApplicationController.Container.GetExportedValue<IUserSettingsService>().ThumbHeight);
            }
        }

        public void DownloadOrSetFrontCover(WebBook webBook)
        {
            SetFrontCoverLocation(DownloadOrLocal(webBook.LargeImage, string.Empty));
        }

        public void DownloadOrSetBackCover(WebBook webBook)
        {
            // The back cover gets the "_back" suffix and the front cover none, so the two
            // downloads for one book get different file names.
            SetBackCoverLocation(DownloadOrLocal(webBook.BackImage, "_back"));
        }

        /// <summary>
        /// A local image path as it is; a web address is downloaded into the cover folder as
        /// "title[suffix].ext". Null when there is no image or the download fails.
        /// </summary>
        private string DownloadOrLocal(string image, string suffix)
        {
            // An image that is not an absolute URI gives null, which the cover setters ignore, so
            // the current cover stays.
            if (string.IsNullOrEmpty(image) || !Uri.TryCreate(image, UriKind.Absolute, out var uri))
            {
                return null;
            }
            if (uri.IsFile)
            {
                // A file URI gives its local path, and nothing is copied.
                return uri.LocalPath;
            }
            try
            {
                var folder = ApplicationController.Container.GetExportedValue<IUserSettingsService>().CoverFolder;
                Directory.CreateDirectory(folder);
                var extension = Path.GetExtension(uri.AbsolutePath);
                var file = Path.Combine(folder, Book.SaveFileName + suffix + (string.IsNullOrEmpty(extension) ? ".jpg" : extension));
                using (var client = new WebClient())
                {
                    client.DownloadFile(uri, file);
                }
                return file;
            }
            catch (Exception e)
            {
                // Any failure, whether creating the folder, building the name or downloading, is
                // logged and gives null, so the cover methods do not throw from here.
                Log.Logger.Error(e);
                return null;
            }
        }

        #endregion

        #region Links

        public void SetPublisher(Publisher publisher)
        {
            Book.Publisher = publisher;
            // The navigation property and the foreign key are set together, and null clears both.
            Book.PublisherId = publisher?.PublisherId;
        }

        public void SetPublisherByName(string name, byte[] image = null)
        {
            var publisher = entityService.PublisherRepository.GetByNameOrCreate(name);
            if (publisher != null)
            {
                // An existing image is kept, and the given one only fills a gap. If the repository
                // returns no publisher, the book is not touched.
                publisher.Image = publisher.Image ?? image;
                SetPublisher(publisher);
            }
        }

        public void SetSeries(Series series)
        {
            Book.Series = series;
            Book.SeriesId = series?.SeriesId;
        }

        public void SetSeriesByName(string name)
        {
            var series = entityService.SeriesRepository.GetByNameOrCreate(name);
            if (series != null)
            {
                // If the repository returns no series, the book keeps its series.
                SetSeries(series);
            }
        }

        /// <summary>
        /// Links the library's author of that id or name; an unknown author is added to the library.
        /// </summary>
        public void AddAuthor(Author author)
        {
            if (author == null)
            {
                return;
            }
            // Looking up by id before name means an author object from another source that has a
            // library author's name links that author, not a copy.
            var known = entityService.AuthorsRepository.Find(author.AuthorId) ?? entityService.AuthorsRepository.GetByName(author.Name);
            if (known == null)
            {
                // An unknown author is added to the library before linking, so the book never
                // refers to an author outside it.
                entityService.Authors.Add(author);
            }
            AddOnce(Book.Authors, known ?? author);
        }

        /// <summary>
        /// Links the author of that name; about and image fill only what the author lacks.
        /// </summary>
        public void AddAuthorByName(string name, string about = null, byte[] image = null)
        {
            var author = entityService.AuthorsRepository.GetByNameOrCreate(name);
            if (author == null)
            {
                return;
            }
            author.Image = author.Image ?? image;
            // About is only filled when it is null or empty, so text that already exists is not
            // overwritten.
            if (string.IsNullOrEmpty(author.About))
            {
                author.About = about;
            }
            AddOnce(Book.Authors, author);
        }

        public void AddAuthors(IEnumerable<BaseAuthor> authors)
        {
            // Only the names are used. The sequence is copied before the loop, so adding to the
            // library cannot disturb the iteration.
            foreach (var author in authors.ToList())
            {
                AddAuthorByName(author.Name);
            }
        }

        public void AddAuthors(IEnumerable<Author> authors, bool replace)
        {
            // With replace true the book's authors are cleared first. With false the new authors
            // are merged, and each one still goes through AddAuthor's lookup and duplicate check.
            Replace(Book.Authors, authors, replace, AddAuthor);
        }

        public void AddGenre(Genre genre)
        {
            AddOnce(Book.Genres, genre);
        }

        public void AddGenres(IEnumerable<string> names)
        {
            foreach (var name in names.ToList())
            {
                // Each name is resolved or created in the library. A null result, for example from
                // a blank name, is skipped by AddOnce.
                AddGenre(entityService.GenresRepository.GetByNameOrCreate(name));
            }
        }

        public void AddGenres(IEnumerable<Genre> genres, bool replace)
        {
            Replace(Book.Genres, genres, replace, AddGenre);
        }

        public void AddTag(Tag tag)
        {
            AddOnce(Book.Tags, tag);
        }

        public void AddTagByName(string name)
        {
            AddTag(entityService.TagsRepository.GetByNameOrCreate(name));
        }

        public void AddTags(IEnumerable<string> names)
        {
            foreach (var name in names.ToList())
            {
                AddTagByName(name);
            }
        }

        public void AddTags(IEnumerable<Tag> tags, bool replace)
        {
            Replace(Book.Tags, tags, replace, AddTag);
        }

        public void AddBookFile(BookFile bookFile)
        {
            if (bookFile == null)
            {
                return;
            }
            // The back reference and the id are set before adding, so the file points to this
            // book. A file already in the list is not added twice.
            bookFile.Book = Book;
            bookFile.BookId = Book.BookId;
            AddOnce(Book.BookFiles, bookFile);
        }

        #endregion

        #region Files

        public static BookFile CreateBookFile(string path)
        {
            // The size is read from disk when the file exists, and is 0 otherwise.
            return CreateBookFile(path, File.Exists(path) ? new FileInfo(path).Length : 0L);
        }

        public static BookFile CreateBookFile(string path, long size)
        {
            return CreateBookFile(path, null, size);
        }

        /// <summary>
        /// A file on the drive of its path root; null for a path without a root.
        /// </summary>
        public static BookFile CreateBookFile(string path, string md5, long size)
        {
            // An empty path gives null without any drive lookup.
            return string.IsNullOrEmpty(path) ? null : CreateBookFile(path, BookExtension.GetDriveByFilePath(path), md5, size);
        }

        public static BookFile CreateBookFile(string path, Drive drive, string md5, long size)
        {
            if (string.IsNullOrEmpty(path) || drive == null)
            {
                return null;
            }
            // An empty MD5 is stored as null, so an empty hash and no hash are the same.
            var bookFile = new BookFile { MD5 = string.IsNullOrEmpty(md5) ? null : md5 };
            ChangePathBookFile(path, bookFile, size, drive);
            return bookFile;
        }

        /// <summary>
        /// Moves the file record to the path (and the drive of its root) with the new size.
        /// </summary>
        public static void ChangePathBookFile(string path, BookFile bookFile, long size)
        {
            // If no drive is found, the record keeps its old path, drive and size.
            ChangePathBookFile(path, bookFile, size, string.IsNullOrEmpty(path) ? null : BookExtension.GetDriveByFilePath(path));
        }

        public static bool Save()
        {
            // Returns whether the entity controller saved.
            return ApplicationController.Container.GetExportedValue<IEntityController>().Save();
        }

        private static void ChangePathBookFile(string path, BookFile bookFile, long size, Drive drive)
        {
            // Drive, path and size change together or not at all, so a record is never left half
            // moved.
            if (drive == null)
            {
                return;
            }
            bookFile.Drive = drive;
            bookFile.DriveId = drive.DriveId;
            bookFile.SetPath(path);
            bookFile.Size = size;
        }

        #endregion

        private static string Digits(string isbn)
        {
            return isbn?.Replace("-", string.Empty).Replace(" ", string.Empty);
        }

        private static void AddOnce<T>(ICollection<T> items, T item) where T : class
        {
            // Contains uses the collection's equality, so an item that is already there, or null,
            // is skipped.
            if (item != null && !items.Contains(item))
            {
                items.Add(item);
            }
        }

        private static void Replace<T>(ICollection<T> items, IEnumerable<T> newItems, bool replace, Action<T> add)
        {
            if (replace)
            {
                // Clearing happens before the new items are copied and added. Without replace, the
                // new items are merged with the current ones.
                items.Clear();
            }
            foreach (var item in newItems.ToList())
            {
                add(item);
            }
        }
    }
}
