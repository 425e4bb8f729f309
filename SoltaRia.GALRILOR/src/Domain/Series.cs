/*
 * Entity Framework entity for a book series, mapped to the Series table, with data-annotation
 * validation and change notification through SetProperty. Its book count is read lazily from
 * DataBaseController and cached until Refresh clears it and notifies listeners.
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

    [Table("Series")]
    public class Series : ValidatableModel, IItem
    {
        #region Constructor

        /// <summary>
        /// A new series gets a fresh Guid, the localized default name and an empty book collection.
        /// </summary>
        public Series()
        {
            SeriesId = Guid.NewGuid();
            Name = Resource.NewSeries;
            Books = new ContinuousCollection<Book>();
        }

        /// <summary>
        /// Sets nothing and ignores its argument: SeriesId stays Guid.Empty, and Name, Books and
        /// the other fields stay null.
        /// </summary>
        protected Series(bool indesign)
        {
        }

        #endregion

        #region Property

        private string name;

        public Guid SeriesId
        {
            get { return seriesId; }
            set { SetProperty(ref seriesId, value); }
        }

        [Display(Name = "Name"),
         Required(ErrorMessageResourceName = "SeriesMandatory", ErrorMessageResourceType = typeof(Resource)),
         StringLength(255, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resource))
        ]
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        /// <summary>
        /// The first read calls CountSeriesBooks for the current SeriesId and caches the result.
        /// Later reads return the cached value, even if the books or SeriesId change, until Refresh
        /// runs.
        /// </summary>
        [NotMapped]
        public int BooksCount
        {
            get
            {
                if (!booksCount.HasValue)
                {
                    booksCount = DataBaseController.CountSeriesBooks(SeriesId);
                }

                return booksCount.Value;
            }
        }

        /// <summary>
        /// Clears the cache and raises BooksCount changed, so the next read of BooksCount queries
        /// the database again.
        /// </summary>
        public void Refresh()
        {
            booksCount = null;
            RaisePropertyChanged("BooksCount");
        }

        [MaxLength,
         Column(TypeName = "image")]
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

        private Guid seriesId;
        private byte[] image;
        private string about;

        #endregion

        #region Navigation Properties

        public virtual ObservableCollection<Book> Books { get; set; }

        #endregion

        #region Interface IItem

        /// <summary>
        /// Passes through the base validation state for IItem. NotMapped keeps Entity Framework
        /// from treating it as a column.
        /// </summary>
        [NotMapped]
        public bool HasErrors
        {
            get { return base.HasErrors; }
        }

        #endregion

        private int? booksCount;

        public override string ToString()
        {
            return "Series: " + Name;
        }
    }
}
