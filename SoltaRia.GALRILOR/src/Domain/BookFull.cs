/*
 * Entity holding a book's thumbnail image, table of contents and description in its own table,
 * keyed by BookId as configured in BookLibraryEntities.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Waf.Foundation;

namespace SoltaRia.GALRILOR.Domain
{
    [Table("BookFull")]
    public class BookFull : ValidatableModel, IFormattable
    {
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

        private byte[] thumb;

        /// <summary>
        /// Computed means Entity Framework reads Thumb from the database but never writes it on
        /// insert or update; the protected internal setter limits assignment to this assembly and
        /// subclasses.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [Column(TypeName = "image")]
        [MaxLength]
        public byte[] Thumb
        {
            get
            {
                return this.thumb;
            }
            protected internal set
            {
                this.SetProperty(ref this.thumb, value, "Thumb");
            }
        }
        private string toc;

        [MaxLength]
        [Column(TypeName = "ntext")]
        public string TOC
        {
            get
            {
                return this.toc;
            }
            set
            {
                this.SetProperty(ref this.toc, value, "TOC");
            }
        }

        private string description;

        [MaxLength]
        [Column(TypeName = "ntext")]
        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.SetProperty(ref this.description, value, "Description");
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
        /// Formatted output is the BookId in default Guid form, ignoring format and provider.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return BookId.ToString();
        }
    }
}
