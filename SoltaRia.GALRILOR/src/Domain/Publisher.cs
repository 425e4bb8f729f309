/*
 * Entity for a publisher with a name, an optional image and about text, and its books. The public
 * constructor gives a new publisher a fresh id, the localized default name and an empty book
 * collection. BooksCount asks DataBaseController once and caches the answer until Refresh clears
 * it and raises a change notification.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Waf.Foundation;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.Common;

namespace SoltaRia.GALRILOR.Domain
{
    [Table("Publisher")]
    public class Publisher : ValidatableModel, IItem
    {
        public Publisher()
        {
            PublisherId = Guid.NewGuid();
            Name = Resources.Strings.NewPublisher;
            Books = new ContinuousCollection<Book>();
        }

        /// <summary>
        /// Leaves id, name and Books unset, unlike the public constructor.
        /// </summary>
        protected Publisher(bool indesign){}

        private string name;

        private Guid publisherId;

        private byte[] image;

        private string about;

        public Guid PublisherId
        {
            get
            {
                return this.publisherId;
            }
            set
            {
                this.SetProperty(ref this.publisherId, value,"PublisherId");
            }
        }

        /// <summary>
        /// Validation requires a name of at most 255 characters, reporting failures with the
        /// PublisherMandatory and FieldMaxLenght resource messages.
        /// </summary>
        [Display(Name = "Name")]
        [StringLength(255, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        [Required(ErrorMessageResourceName = "PublisherMandatory", ErrorMessageResourceType = typeof(Resources.Strings))]
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.SetProperty(ref this.name, value,"Name");
            }
        }

        [MaxLength]
        [Column(TypeName = "image")]
        public byte[] Image
        {
            get
            {
                return this.image;
            }
            set
            {
                this.SetProperty(ref this.image, value,"Image");
            }
        }

        [MaxLength]
        [Display(Name = "About")]
        [Column(TypeName = "ntext")]
        public string About
        {
            get
            {
                return this.about;
            }
            set
            {
                this.SetProperty(ref this.about, value,"About");
            }
        }

        /// <summary>
        /// Virtual so Entity Framework can lazy-load the books through a proxy.
        /// </summary>
        public virtual System.Collections.ObjectModel.ObservableCollection<Book> Books { get; set; }

        [NotMapped]
        public new bool HasErrors
        {
            get
            {
                return base.HasErrors;
            }
        }

        private int? booksCount;

        [NotMapped]
        public int BooksCount
        {
            get
            {
                // If the first read counts 5 books, later reads return 5 without a query even
                // after books change, until Refresh clears the cache.
                if (!booksCount.HasValue)
                {
                    booksCount = DataBaseController.CountPublisherBooks(this.PublisherId);
                }
                return booksCount.Value;
            }
        }

        public void Refresh()
        {
            booksCount = null;
            // Raising the change after clearing the cache makes bound views re-read BooksCount,
            // which then queries again.
            RaisePropertyChanged("BooksCount");
        }

        public override string ToString()
        {
            return "Publisher: " + Name;
        }
    }
}
