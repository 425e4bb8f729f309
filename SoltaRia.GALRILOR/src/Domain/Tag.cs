/*
 * Entity Framework entity for a tag on books, mapped to the Tag table, with validation attributes
 * and change notification through SetProperty. It mirrors Series: BooksCount queries
 * DataBaseController once and keeps the value, and Refresh drops the cached count and raises a
 * change so the count is fetched again.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Waf.Foundation;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Properties;
using SoltaRia.Common;

namespace SoltaRia.GALRILOR.Domain
{
    using Resource = Resources.Strings;

    [Table("Tag")]
    public class Tag : ValidatableModel, IItem
    {
        #region Constructors

        /// <summary>
        /// A new tag starts with its own Guid, the localized default tag name and an empty book
        /// collection.
        /// </summary>
        public Tag()
        {
            TagId = Guid.NewGuid();
            Name = Resource.NewTag;
            Books = new ContinuousCollection<Book>();
        }

        /// <summary>
        /// Leaves every field at its default and ignores the flag: TagId is Guid.Empty, and Name
        /// and Books are null.
        /// </summary>
        protected Tag(bool indesign)
        {
        }

        #endregion

        #region Property

        private string name;

        public Guid TagId
        {
            get { return tagId; }
            set { SetProperty(ref tagId, value); }
        }

        [Display(Name = "Name"),
         Required(ErrorMessageResourceName = "TagMandatory", ErrorMessageResourceType = typeof(Resource)),
         StringLength(255, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resource))
        ]
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        [MaxLength,
         Column(TypeName = "image")
        ]
        public byte[] Image
        {
            get { return image; }
            set { SetProperty(ref image, value); }
        }

        [MaxLength,
         Display(Name = "About"),
         Column(TypeName = "ntext")
        ]
        public string About
        {
            get { return about; }
            set { SetProperty(ref about, value); }
        }

        private Guid tagId;
        private byte[] image;
        private string about;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// Virtual so that Entity Framework can lazy-load the related books through a proxy.
        /// </summary>
        public virtual ObservableCollection<Book> Books { get; set; }

        #endregion

        #region Interface IItem

        [NotMapped]
        public bool HasErrors
        {
            get { return base.HasErrors; }
        }

        #endregion

        /// <summary>
        /// Not stored in the table. The count comes from CountTagBooks for TagId on the first read
        /// only, and it stays unchanged until Refresh clears it.
        /// </summary>
        [NotMapped]
        public int BooksCount
        {
            get
            {
                if (!booksCount.HasValue)
                {
                    booksCount = DataBaseController.CountTagBooks(TagId);
                }

                return booksCount.Value;
            }
        }

        /// <summary>
        /// Resetting to null before raising the event makes bound readers run a new CountTagBooks
        /// query.
        /// </summary>
        public void Refresh()
        {
            booksCount = null;
            RaisePropertyChanged("BooksCount");
        }

        private int? booksCount;

        /// <summary>
        /// There is no space after the colon, unlike Series; a null Name gives just "Tag:".
        /// </summary>
        public override string ToString()
        {
            return "Tag:" + Name;
        }
    }
}
