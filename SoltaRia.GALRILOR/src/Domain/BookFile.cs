/*
 * Entity for one stored copy of a book: a drive-relative Path, its Size and MD5, and keys to its
 * Book and Drive. BookLocation joins Drive.Letter and Path into a full path. The file name,
 * extension, existence check, file-time strings and URL in the region below all derive from
 * BookLocation, and give empty text, "-", "#" or false when it cannot be built. SetPath is how
 * other code changes Path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Waf.Foundation;
using SoltaRia.Common;


namespace SoltaRia.GALRILOR.Domain
{
    [Table("BookFile")]
    public class BookFile : ValidatableModel, IFormattable, IItem
    {

        /// <summary>
        /// A new instance gets a fresh key here; Entity Framework assigns the stored BookFileId
        /// over it when a row is loaded.
        /// </summary>
        public BookFile()
        {
            this.BookFileId = System.Guid.NewGuid();
        }

        private Guid fileId;

        public Guid BookFileId
        {
            get
            {
                return this.fileId;
            }
            set
            {
                this.SetProperty(ref this.fileId, value, "BookFileId");
            }
        }

        private string path;

        /// <summary>
        /// Holds the path relative to the drive root, not the full path; the private setter leaves
        /// SetPath as the only way for other code to change it.
        /// </summary>
        [Column(TypeName = "ntext")]
        public string Path
        {
            get
            {
                return this.path;
            }
            private set
            {
                this.SetProperty(ref this.path, value, "Path");
            }
        }

        public void SetPath(string newpath)
        {
            if (string.IsNullOrEmpty(newpath))
                return;
            // Strips the leading drive letter, then the leading separator, so
            // "D:\Books\a.pdf" with Letter "D:" is stored as "Books\a.pdf". Drive must be set
            // first, or Drive.Letter throws; a null or empty path leaves Path unchanged.
            if (newpath.StartsWith(Drive.Letter)) newpath = newpath.Substring(Drive.Letter.Length);
            Path = newpath.TrimStart(System.IO.Path.DirectorySeparatorChar);
            // BookLocation is derived from Path, so without this notification bound views would
            // keep showing the old full location.
            RaisePropertyChanged("BookLocation");
        }

        private long? size;

        public long? Size
        {
            get
            {
                return this.size;
            }
            set
            {
                this.SetProperty(ref this.size, value, "Size");
            }
        }

        private string md5;

        /// <summary>
        /// 32 is the length of an MD5 digest written as hex digits; longer values fail validation
        /// with the FieldMaxLenght resource message.
        /// </summary>
        [Display(Name = "MD5")]
        [StringLength(32, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        public string MD5
        {
            get
            {
                return this.md5;
            }
            set
            {
                this.SetProperty(ref this.md5, value, "MD5");
            }
        }

        /// <summary>
        /// Foreign key values for the required Drive and Book links configured in
        /// BookLibraryEntities.
        /// </summary>
        private Guid driveId;

        public Guid DriveId
        {
            get
            {
                return this.driveId;
            }
            set
            {
                this.SetProperty(ref this.driveId, value, "DriveId");
            }
        }

        private Guid bookId;

        public Guid BookId
        {
            get
            {
                return this.bookId;
            }
            set
            {
                this.SetProperty(ref this.bookId, value, "BookId");
            }
        }

        /// <summary>
        /// Virtual so Entity Framework can lazy-load it through a proxy; BookLocation, DriveName
        /// and DriveImage treat a null Drive as empty.
        /// </summary>
        public virtual Drive Drive
        {
            get;
            set;
        }

        public virtual Book Book
        {
            get;
            set;
        }

        /// <summary>
        /// Re-exposes the base HasErrors with NotMapped so Entity Framework does not map it as a
        /// column.
        /// </summary>
        [NotMapped]
        public new bool HasErrors
        {
            get
            {
                return base.HasErrors;
            }
        }

        /// <summary>
        /// Formatted output ignores format and provider and gives the stored relative Path, while
        /// the plain ToString below gives only the file name.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return Path;
        }

        public override string ToString()
        {
            return FileName;
        }

        public void Refresh()
        {
            
        }






        #region исцисления
        [NotMapped]
        public string BookLocation
        {
            get
            {
                // Letter "D:\" is trimmed to "D:" and one separator is added back, so "D:" and
                // "D:\" both give "D:\", and Path "Books\a.pdf" becomes "D:\Books\a.pdf"; a null
                // Drive or an empty Path or Letter yields an empty string.
                if (!(Drive == null) && !String.IsNullOrEmpty(this.Path) && !String.IsNullOrEmpty(Drive.Letter))
                    return System.IO.Path.Combine(Drive.Letter.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar, this.Path);
                return String.Empty;
            }
            set { }
        }

        [NotMapped]
        public string BookLocationLastAccess
        {
            get
            {
                // The timestamp is read from disk on every get and shown with the current
                // culture's short date and time; a missing file gives "-".
                if (!BookLocationExist)
                    return "-";
                System.DateTime date = File.GetLastAccessTime(this.BookLocation);
                return String.Format("{0} {1}", date.ToShortDateString(), date.ToShortTimeString());
            }
        }

        [NotMapped]
        public string BookLocationLastWrite
        {
            get
            {
                if (!BookLocationExist)
                    return "-";
                System.DateTime date = File.GetLastWriteTime(this.BookLocation);
                return String.Format("{0} {1}", date.ToShortDateString(), date.ToShortTimeString());
            }
        }

        [NotMapped]
        public string DriveName
        {
            get
            {
                if (Drive == null)
                {
                    return String.Empty;
                }
                return Drive.DriveName;
            }
        }

        [NotMapped]
        public string DriveImage
        {
            get
            {
                if (Drive == null)
                {
                    return String.Empty;
                }
                return Drive.Type;
            }
        }

        [NotMapped]
        public string Extension
        {
            get
            {
                // GetExtension keeps the dot, so ".pdf" here becomes ".PDF" and ".pdf" in the two
                // properties below; an empty location gives an empty extension.
                return System.IO.Path.GetExtension(this.BookLocation);
            }
        }

        [NotMapped]
        public string ExtensionUpper
        {
            get
            {
                return this.Extension.ToUpper();
            }
        }

        [NotMapped]
        public string ExtensionLower
        {
            get
            {
                return this.Extension.ToLower();
            }
        }

        [NotMapped]
        public string FileName
        {
            get
            {
                return System.IO.Path.GetFileName(this.BookLocation);
            }
        }

        [NotMapped]
        public string FileNameWithoutExtension
        {
            get
            {
                return System.IO.Path.GetFileNameWithoutExtension(this.BookLocation);
            }
        }

        /// <summary>
        /// The Windows path limit: locations of this length or longer are checked with the \\?\
        /// extended-length prefix, so a 300-character location is tested as "\\?\D:\...".
        /// </summary>
        private const int MAX_PATH = 260;

        [NotMapped]
        public bool BookLocationExist
        {
            get
            {
                if (this.BookLocation.Length < MAX_PATH)
                    return File.Exists(this.BookLocation);

                return File.Exists(@"\\?\" + this.BookLocation);
            }
        }

        [NotMapped]
        public string BookLocationHtml
        {
            get
            {
                if (String.IsNullOrEmpty(this.BookLocation))
                    return "#";
                return @"file:///" + this.BookLocation.Replace(":", "|");
            }
        }

        [NotMapped]
        public string FormatSize
        {
            get
            {
                // A null Size is formatted as 0.
                return string.Format(new FileSizeFormatProvider(), "{0:fs}", this.Size.GetValueOrDefault());
            }
        }

        [NotMapped]
        public string FormatSizeFull
        {
            get
            {
                // The localized Size label comes first, then the already formatted size string.
                return string.Format(new FileSizeFormatProvider(), "{1} {0:fs}", FormatSize,Resources.Strings.Size);
            }
        }

        [NotMapped]
        public string Name
        {
            get { return BookLocation; }
            set { }
        }


        #endregion

    }
}
