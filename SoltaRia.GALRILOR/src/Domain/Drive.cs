/*
 * Entity for a storage volume that book files live on, identified by Serial and reached through
 * Letter, which BookFile uses as the root of its relative paths. The constructor gives each new
 * drive a fresh DriveId and empty collections for its files and its front and back cover books.
 * Unmapped properties in the Locations region format the letter and name for display and ask
 * DataBaseController how many books the drive holds.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Waf.Foundation;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.Common;


namespace SoltaRia.GALRILOR.Domain
{
    [Table("Drive")]
    public class Drive : ValidatableModel, IItem
    {

        private Guid driveId;

        private string serial;

        private string name;

        private string letter;

        private string type;



        public Drive()
        {
            DriveId = Guid.NewGuid();
            BookFiles = new ContinuousCollection<BookFile>();
            BooksFrontCover = new ContinuousCollection<Book>();
            BooksBackCover = new ContinuousCollection<Book>();
        }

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

        /// <summary>
        /// Each text column is limited to 100 characters; longer values fail validation with the
        /// FieldMaxLenght resource message.
        /// </summary>
        [Display(Name = "Serial")]
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        public string Serial
        {
            get
            {
                return this.serial;
            }
            set
            {
                this.SetProperty(ref this.serial, value, "Serial");
            }
        }
        [Display(Name = "Name")]
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.SetProperty(ref this.name, value, "Name");
            }
        }

        [Display(Name = "Letter")]
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        public string Letter
        {
            get
            {
                return this.letter;
            }
            set
            {
                this.SetProperty(ref this.letter, value, "Letter");
            }
        }


        [Display(Name = "Type")]
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        public string Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.SetProperty(ref this.type, value, "Type");
            }
        }


        [NotMapped]
        public new bool HasErrors
        {
            get
            {
                return base.HasErrors;
            }
        }


        /// <summary>
        /// Virtual for lazy loading; the constructor fills all three with empty collections, so a
        /// new drive never starts with null lists.
        /// </summary>
        public virtual ObservableCollection<Book> BooksBackCover { get; set; }        
        public virtual ObservableCollection<Book> BooksFrontCover { get; set; }

        public virtual ObservableCollection<BookFile> BookFiles { get; set; }

        public void Refresh()
        {
        }




        #region Locations

        [NotMapped]
        public string DriveLetter
        {
            get
            {
                // A local letter loses every separator, so "D:\" becomes "D:", while a network
                // path starting with two backslashes, such as "\\server\share", is returned
                // unchanged; a null or empty Letter is returned as is.
                if (!string.IsNullOrEmpty(Letter) && !Letter.StartsWith(@"\\"))
                {
                    return Letter.Replace(Path.DirectorySeparatorChar.ToString(), string.Empty);
                }
                else return Letter;
            }
        }

        [NotMapped]
        public string DriveName
        {
            get
            {
                if (!String.IsNullOrEmpty(Letter))
                {
                    // With Letter "D:\", Name "Data" and Serial "1234" this gives "Data (D:),
                    // Serial: 1234"; Trim removes only leading and trailing separators, and
                    // without a Letter only Name is shown.
                    return string.Format("{0} ({1}), Serial: {2}", Name,
                        Letter.StartsWith(@"\\") ? Letter : Letter.Trim(Path.DirectorySeparatorChar), Serial);
                }
                else return Name;
            }
        }


        [NotMapped]
        public int BooksCount
        {
            get
            {
                // Not cached: every read runs a count through DataBaseController.
                return DataBaseController.CountDriveBooks(DriveId);
            }
        }



        /// <summary>
        /// Not set by the constructor, so it is null until other code assigns it.
        /// </summary>
        [NotMapped]
        public ObservableCollection<ILocationDirectory> ChildItems { get; set; }
        #endregion


    }
}
