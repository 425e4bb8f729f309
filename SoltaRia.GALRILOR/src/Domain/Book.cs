using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Waf.Foundation;
using SoltaRia.Common;

namespace SoltaRia.GALRILOR.Domain
{
    using Resource = Resources.Strings;

    /// <summary>
    /// Book entity. Covers are stored relative to their drive, like BookFile.Path; the large
    /// text and the thumbnail live in BookFull.
    /// </summary>
    [Table("Book")]
    public class Book : ValidatableModel
    {
        #region Constructor

        public Book()
        {
            // The key is generated here, so a new book has an id before it is saved.
            BookId = Guid.NewGuid();
            Title = Resource.NewBook;
            Authors = new ContinuousCollection<Author>();
            Genres = new ContinuousCollection<Genre>();
            Tags = new ContinuousCollection<Tag>();
            BookFiles = new ContinuousCollection<BookFile>();
        }

        #endregion

        #region Property

        private Guid bookId;
        private string title, subTitle, isbn10, isbn13, edition, format, price, language, weight, link;
        private string custom1, custom2, custom3, custom4, custom5, lccn, lcCall, dewey, asin, googleId, authorsRoles;
        private string frontCover, backCover;
        private int pages, issueNumber, volume, year, month, day;
        private short? rating;
        private double? lenght, width, height;
        private DateTime? dateAdd;
        private Guid? driveIdFrontCover, driveIdBackCover, publisherId, seriesId;
        private BookFull bookFull;

        public Guid BookId
        {
            get { return bookId; }
            set { SetProperty(ref bookId, value); }
        }

        [Display(Name = "Title"),
         Required(ErrorMessageResourceName = "TitleMandatory", ErrorMessageResourceType = typeof(Resource)),
         StringLength(250, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resource))]
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        [StringLength(200, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resource))]
        public string SubTitle
        {
            get { return subTitle; }
            set { SetProperty(ref subTitle, value); }
        }

        [ISBN10Correct("ISBN10", ErrorMessageResourceName = "ISBN10NotCorrect", ErrorMessageResourceType = typeof(Resource))]
        public string ISBN10
        {
            get { return isbn10; }
            set { SetProperty(ref isbn10, value); }
        }

        [ISBN13Correct("ISBN13", ErrorMessageResourceName = "ISBN13NotCorrect", ErrorMessageResourceType = typeof(Resource))]
        public string ISBN13
        {
            get { return isbn13; }
            set { SetProperty(ref isbn13, value); }
        }

        public int Pages
        {
            get { return pages; }
            set { SetProperty(ref pages, value); }
        }

        public short? Rating
        {
            get { return rating; }
            set { SetProperty(ref rating, value); }
        }

        public string Edition
        {
            get { return edition; }
            set { SetProperty(ref edition, value); }
        }

        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resource))]
        public string Format
        {
            get { return format; }
            set { SetProperty(ref format, value); }
        }

        [StringLength(10, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resource))]
        public string Price
        {
            get { return price; }
            set { SetProperty(ref price, value); }
        }

        [StringLength(40, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resource))]
        public string Language
        {
            get { return language; }
            set { SetProperty(ref language, value); }
        }

        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resource))]
        public string Weight
        {
            get { return weight; }
            set { SetProperty(ref weight, value); }
        }

        [Column(TypeName = "ntext")]
        public string Link
        {
            get { return link; }
            set { SetProperty(ref link, value); }
        }

        public double? Lenght
        {
            get { return lenght; }
            set { SetProperty(ref lenght, value); }
        }

        public double? Width
        {
            get { return width; }
            set { SetProperty(ref width, value); }
        }

        public double? Height
        {
            get { return height; }
            set { SetProperty(ref height, value); }
        }

        public string Custom1 { get { return custom1; } set { SetProperty(ref custom1, value); } }

        public string Custom2 { get { return custom2; } set { SetProperty(ref custom2, value); } }

        public string Custom3 { get { return custom3; } set { SetProperty(ref custom3, value); } }

        public string Custom4 { get { return custom4; } set { SetProperty(ref custom4, value); } }

        public string Custom5 { get { return custom5; } set { SetProperty(ref custom5, value); } }

        [StringLength(30, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resource))]
        public string LCCN { get { return lccn; } set { SetProperty(ref lccn, value); } }

        [StringLength(30, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resource))]
        public string LcCall { get { return lcCall; } set { SetProperty(ref lcCall, value); } }

        [StringLength(30, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resource))]
        public string Dewey { get { return dewey; } set { SetProperty(ref dewey, value); } }

        public string ASIN { get { return asin; } set { SetProperty(ref asin, value); } }

        public string GoogleID { get { return googleId; } set { SetProperty(ref googleId, value); } }

        public int IssueNumber { get { return issueNumber; } set { SetProperty(ref issueNumber, value); } }

        public int Volume { get { return volume; } set { SetProperty(ref volume, value); } }

        /// <summary>
        /// JSON map of author id to role name; read through BookExtension.GetBookAuthorsRole.
        /// </summary>
        public string AuthorsRoles { get { return authorsRoles; } set { SetProperty(ref authorsRoles, value); } }

        /// <summary>
        /// Year, Month and Day of publication; 0 means not known.
        /// </summary>
        public int Year { get { return year; } set { SetProperty(ref year, value); } }

        public int Month { get { return month; } set { SetProperty(ref month, value); } }

        public int Day { get { return day; } set { SetProperty(ref day, value); } }

        public DateTime? DateAdd { get { return dateAdd; } set { SetProperty(ref dateAdd, value); } }

        /// <summary>
        /// Front cover path relative to DriveFrontCover.
        /// </summary>
        [Column(TypeName = "ntext")]
        public string FrontCover { get { return frontCover; } set { SetProperty(ref frontCover, value); } }

        [Column(TypeName = "ntext")]
        public string BackCover { get { return backCover; } set { SetProperty(ref backCover, value); } }

        public Guid? DriveIdFrontCover { get { return driveIdFrontCover; } set { SetProperty(ref driveIdFrontCover, value); } }

        public Guid? DriveIdBackCover { get { return driveIdBackCover; } set { SetProperty(ref driveIdBackCover, value); } }

        public Guid? PublisherId { get { return publisherId; } set { SetProperty(ref publisherId, value); } }

        public Guid? SeriesId { get { return seriesId; } set { SetProperty(ref seriesId, value); } }

        #endregion

        #region Navigation Properties

        public virtual ObservableCollection<Author> Authors { get; set; }

        public virtual ObservableCollection<Genre> Genres { get; set; }

        public virtual ObservableCollection<Tag> Tags { get; set; }

        public virtual ObservableCollection<BookFile> BookFiles { get; set; }

        public virtual Publisher Publisher { get; set; }

        public virtual Series Series { get; set; }

        [ForeignKey("DriveIdFrontCover"), InverseProperty("BooksFrontCover")]
        public virtual Drive DriveFrontCover { get; set; }

        [ForeignKey("DriveIdBackCover"), InverseProperty("BooksBackCover")]
        public virtual Drive DriveBackCover { get; set; }

        /// <summary>
        /// Kept in its own table under the same BookId and loaded only when asked for, so it is
        /// not mapped as a navigation.
        /// </summary>
        [NotMapped]
        public BookFull BookFull
        {
            get { return bookFull; }
            set
            {
                if (value != null) value.BookId = BookId;
                SetProperty(ref bookFull, value);
            }
        }

        #endregion

        #region Not mapped

        [NotMapped]
        public byte[] Thumb
        {
            get { return BookFull?.Thumb; }
            set
            {
                if (BookFull == null) BookFull = new BookFull();
                BookFull.Thumb = value;
                RaisePropertyChanged("Thumb");
            }
        }

        [NotMapped]
        public string Description
        {
            get { return BookFull?.Description; }
            set
            {
                if (BookFull == null) BookFull = new BookFull();
                BookFull.Description = value;
                RaisePropertyChanged("Description");
            }
        }

        [NotMapped]
        public string TOC
        {
            get { return BookFull?.TOC; }
            set
            {
                if (BookFull == null) BookFull = new BookFull();
                BookFull.TOC = value;
                RaisePropertyChanged("TOC");
            }
        }

        /// <summary>
        /// Built from Year, Month and Day; setting it splits the date back into them.
        /// </summary>
        [NotMapped]
        public DateTime? PublishDate
        {
            get
            {
                if (Year <= 0) return null;
                return new DateTime(Year, Math.Min(Math.Max(Month, 1), 12), 1).AddDays(Math.Max(Day, 1) - 1);
            }
            set
            {
                Year = value?.Year ?? 0;
                Month = value?.Month ?? 0;
                Day = value?.Day ?? 0;
                RaisePropertyChanged("PublishDate");
                RaisePropertyChanged("Published");
            }
        }

        [NotMapped]
        public string Published
        {
            get
            {
                if (Year <= 0) return null;
                if (Month <= 0) return Year.ToString();
                return Day <= 0 ? string.Format("{0:D2}.{1}", Month, Year) : PublishDate.Value.ToShortDateString();
            }
        }

        [NotMapped]
        public long? Size { get; set; }

        [NotMapped]
        public string MD5 { get; set; }

        [NotMapped]
        public string FrontCoverLocation
        {
            get { return CoverLocation(DriveFrontCover, FrontCover); }
        }

        [NotMapped]
        public string BackCoverLocation
        {
            get { return CoverLocation(DriveBackCover, BackCover); }
        }

        /// <summary>
        /// Full path of the first file of the book, empty without files.
        /// </summary>
        [NotMapped]
        public string BookLocation
        {
            get { return BookFiles?.FirstOrDefault()?.BookLocation ?? string.Empty; }
        }

        /// <summary>
        /// Title with the characters a file name can't hold removed, used to name cover files.
        /// </summary>
        [NotMapped]
        public string SaveFileName
        {
            get
            {
                string name = string.Concat((Title ?? string.Empty).Split(System.IO.Path.GetInvalidFileNameChars())).Trim();
                return string.IsNullOrEmpty(name) ? BookId.ToString() : name;
            }
        }

        [NotMapped]
        public string FullTitle
        {
            get { return string.IsNullOrEmpty(SubTitle) ? Title : Title + ": " + SubTitle; }
        }

        [NotMapped]
        public string AuthorsLine
        {
            get { return string.Join("; ", Authors.Select(a => a.FullNameReverse)); }
        }

        [NotMapped]
        public bool IsValid
        {
            get { return string.IsNullOrEmpty(((System.ComponentModel.IDataErrorInfo)this).Error); }
        }

        [NotMapped]
        public bool IsISBN13Exists { get; set; }

        [NotMapped]
        public new bool HasErrors
        {
            get { return base.HasErrors; }
        }

        #endregion

        #region Methods

        public void UpdateAuthors()
        {
            RaisePropertyChanged("Authors");
            RaisePropertyChanged("AuthorsLine");
        }

        public void RefreshBookView()
        {
            RaisePropertyChanged(string.Empty);
        }

        public void SetFrontCoverLocation(Drive drive, string path)
        {
            DriveFrontCover = drive;
            DriveIdFrontCover = drive?.DriveId;
            FrontCover = RelativePath(drive, path);
            RaisePropertyChanged("FrontCoverLocation");
        }

        public void SetBackCoverLocation(Drive drive, string path)
        {
            DriveBackCover = drive;
            DriveIdBackCover = drive?.DriveId;
            BackCover = RelativePath(drive, path);
            RaisePropertyChanged("BackCoverLocation");
        }

        public string AuthorsPureToString(int count)
        {
            return string.Join(", ", Authors.Take(count).Select(a => a.FullName));
        }

        public string GenresToString()
        {
            return string.Join(", ", Genres.Select(g => g.Name));
        }

        public string GenresToCVSString()
        {
            return string.Join("||", Genres.Select(g => g.Name));
        }

        public string TagsToString()
        {
            return string.Join(";", Tags.Select(t => t.Name));
        }

        public string GetBookFilesLine()
        {
            return string.Join(", ", BookFiles.Select(f => f.FileName));
        }

        public string GetBookFilesLineExport()
        {
            return string.Join("|", BookFiles.Select(f => f.BookLocation));
        }

        public override string ToString()
        {
            return "Book: " + Title;
        }

        private static string CoverLocation(Drive drive, string path)
        {
            if (drive == null || string.IsNullOrEmpty(path) || string.IsNullOrEmpty(drive.Letter))
                return string.Empty;
            return System.IO.Path.Combine(drive.Letter.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar, path);
        }

        private static string RelativePath(Drive drive, string path)
        {
            if (drive == null || string.IsNullOrEmpty(path) || string.IsNullOrEmpty(drive.Letter)
                || !path.StartsWith(drive.Letter, StringComparison.OrdinalIgnoreCase))
                return path;
            return path.Substring(drive.Letter.Length).TrimStart(System.IO.Path.DirectorySeparatorChar);
        }

        #endregion
    }
}
