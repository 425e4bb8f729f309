/*
 * Holds one author as a persisted, validatable entity whose property setters raise change
 * notifications. Setting FirstName or LastName rebuilds the stored Name in "Last, First" form and
 * notifies the computed FullName and FullNameReverse. BooksCount is read from the database on
 * first use and cached until Refresh clears it. UpdateBooks asks every linked book to update its
 * authors.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;
using System.Windows;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Waf.Foundation;
using SoltaRia.Common;
using i18n = SoltaRia.GALRILOR.Resources.Strings;

namespace SoltaRia.GALRILOR.Domain
{
	[Table("Author")]
	public class Author : ValidatableModel, IItem
	{
		private string name;
		private Guid authorId;
		private byte[] image;
		private string about;
		private string firstname;
		private string lastname;
		private int? booksCount;
		private string birthDate;
		private string deathDate;
		private string link;

		/// <summary>
		/// A new author gets a fresh Guid and a placeholder last name; the LastName setter then
		/// sets Name to that same placeholder, because there is no first name yet.
		/// </summary>
		public Author()
		{
			AuthorId = Guid.NewGuid();
			Name = LastName = i18n.NewAuthor;            
			Books = new ContinuousCollection<Book>();
		}

		/// <summary>
		/// Leaves every field at its default, so no Guid is created and Books stays null.
		/// </summary>
		protected Author(bool indesign)
		{
		}

		public Guid AuthorId
		{
			get { return authorId; }
			set
			{
				SetProperty(ref authorId, value, nameof(AuthorId));	
			}
		}

		[Display(Name = "Name")]
		[StringLength(255, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(i18n))]
		public string Name
		{
			get { return name; }
			set
			{
				SetProperty(ref name, value, nameof(Name));
				
			}
		}

		[Display(Name = "FirstName")]
		[StringLength(255, ErrorMessageResourceName = "FieldMaxLenght",
			ErrorMessageResourceType = typeof(i18n))]
		public string FirstName
		{
			get { return firstname; }
			set
			{
				// Name is rebuilt only when the value really changed, e.g. FirstName "Ann" with
				// LastName "Lee" sets Name to "Lee, Ann".
				if (SetProperty(ref firstname, value, nameof(FirstName)))
				{
					Name = FullNameReverse;
					RaisePropertyChanged(nameof(FullName));
					RaisePropertyChanged(nameof(FullNameReverse));
				}
			}
		}
		
		[Display(Name = "LastName")]
		[Required(ErrorMessageResourceName = "AuthorMandatory", ErrorMessageResourceType = typeof(i18n))]
		[StringLength(255, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(i18n))]
		public string LastName
		{
			get { return lastname; }
			set
			{
				// The same rebuild as in FirstName keeps Name in step when only the last name
				// changes.
				if (SetProperty(ref lastname, value, nameof(LastName)))
				{
					Name = FullNameReverse;
					RaisePropertyChanged(nameof(FullName));
					RaisePropertyChanged(nameof(FullNameReverse));
				}
			}
		}

		public string BirthDate
		{
			get { return birthDate; }
			set
			{
				SetProperty(ref birthDate, value, nameof(BirthDate));
			}
		}

		public string DeathDate
		{
			get { return deathDate; }
			set
			{
				SetProperty(ref deathDate, value, nameof(DeathDate));
			}
		}

		[MaxLength]
		[Display(Name = "Link")]
		[Column(TypeName = "ntext")]
		public string Link
		{
			get { return link; }
			set
			{
				SetProperty(ref link, value, nameof(Link));
			}
		}

		[MaxLength]
		[Column(TypeName = "image")]
		public byte[] Image
		{
			get
			{
				return image;
			}
			set
			{
				SetProperty(ref image, value, nameof(Image));
			}
		}

		[MaxLength]
		[Display(Name = "About")]
		[Column(TypeName = "ntext")]
		public string About
		{
			get { return about; }
			set { SetProperty(ref about, value, nameof(About)); }
		}

		public virtual ObservableCollection<Book> Books { get; set; }

		[NotMapped]
		public string FullName
		{
			get
			{
				// With FirstName "Ann" this gives "Ann Lee"; with no first name it gives the last
				// name, or "" when that is null too.
				if (!string.IsNullOrEmpty(FirstName))
				{
					return FirstName + " " + LastName;
				}
				else
				{
					return LastName ?? "";
				}
			}
		}
		
		[NotMapped]
		public string FullNameReverse
		{
			get
			{
				// Unlike FullName, this returns LastName as it is, so it can be null.
				if (!string.IsNullOrEmpty(FirstName))
				{
					return LastName + @", " + FirstName;
				}
				else
				{
					return LastName;
				}
			}
			
		}

		[NotMapped]
		public bool HasErrors {
			get { return base.HasErrors; }
		}

		[NotMapped]
		public int BooksCount
		{
			get
			{
				// Only the first read queries the database; later reads reuse the cached value
				// until Refresh resets it.
				if (!booksCount.HasValue)
				{
					booksCount = GALRILOR.Applications.Controllers.DataBaseController.CountAuthorBooks(this.AuthorId);
				}
				return booksCount.Value;
			}
		}

		public void Refresh()
		{
			// Clearing the cache makes the next BooksCount read query again, and the notifications
			// make bindings re-read every displayed value.
			booksCount = null;
			RaisePropertyChanged(nameof(BooksCount));
			RaisePropertyChanged(nameof(AuthorId));
			RaisePropertyChanged(nameof(FullName));
			RaisePropertyChanged(nameof(FullNameReverse));
			RaisePropertyChanged(nameof(Name));
		}

		public void UpdateBooks()
		{
			// Works on a copy, so the loop is not broken if Books changes while the books update.
			foreach (Book book in Books.ToList())
			{
				book.UpdateAuthors();
			}
		}

		public override string ToString()
		{
			return $"Author: {FullName}";
		}
	}
}
