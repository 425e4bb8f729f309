/*
 * Models a genre as a node in a tree held by ParentGenreId, ParentGenre and SubGenre. GenrePath
 * walks up the parent links to build a breadcrumb, and GetChildGenres walks down to flatten a
 * subtree. BooksCount asks the entity service's repository for this genre and passes that copy to
 * DataBaseController, then caches the result until Refresh clears it. Setting ParentGenre calls
 * Refresh, so the count, path and name bindings all update after a move. The expand and selection
 * flags hold tree-view state only and are never stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Waf.Foundation;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.Common;
using SoltaRia.Common.Annotations;

namespace SoltaRia.GALRILOR.Domain
{
    /// <summary>
    /// Genres make a tree through ParentGenreId; a null parent marks a root.
    /// </summary>
    [Table("Genre")]
    public class Genre : ValidatableModel, IItem
    {
        /// <summary>
        /// Each new genre gets a fresh key and a localised default name. Both collections start
        /// empty, so a new genre can be walked or bound before any books or sub-genres are added.
        /// </summary>
        public Genre()
        {
            GenreId = Guid.NewGuid();
            Name = Resources.Strings.NewGenre;
            SubGenre = new ContinuousCollection<Genre>();
            Books = new ContinuousCollection<Book>();
        }

        private string name;

        private Guid genreId;

        private byte[] image;

        private string about;

        private bool isExpanded;



        public Guid GenreId
        {
            get
            {
                return this.genreId;
            }
            set
            {
                this.SetProperty(ref this.genreId, value, "GenreId");
            }
        }

        /// <summary>
        /// Validation rejects an empty name or one longer than 255 characters, using messages from
        /// the localised resources.
        /// </summary>
        [Display(Name = "Name")]
        [StringLength(255, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType=typeof(Resources.Strings))]
        [Required(ErrorMessageResourceName = "GenreMandatory", ErrorMessageResourceType = typeof(Resources.Strings))]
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
                this.SetProperty(ref this.image, value, "Image");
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
                this.SetProperty(ref this.about, value, "About");
            }
        }



        private Guid? parentGenreId;

        public Guid? ParentGenreId
        {
            get
            {
                return this.parentGenreId;
            }
            set
            {
                this.SetProperty(ref this.parentGenreId, value, "ParentGenreId");
            }
        }

        /// <summary>
        /// Hides the base flag and marks it NotMapped, so the validation state never becomes a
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
        /// This is the other side of ParentGenre; each child's ParentGenreId holds this genre's
        /// GenreId.
        /// </summary>
        [InverseProperty("ParentGenre")]
        [ForeignKey("ParentGenreId")]
        public virtual ICollection<Genre> SubGenre { get; set; }


        private Genre parentGenre;

        [InverseProperty("SubGenre")]
        public virtual Genre ParentGenre
        {
            get
            {
                return this.parentGenre;
            }
            set
            {
                this.SetProperty(ref this.parentGenre, value, "ParentGenre");
                // Refresh clears the cached count and raises the path change so the breadcrumb
                // follows the new parent.
                Refresh();
            }
        }

        public virtual System.Collections.ObjectModel.ObservableCollection<Book> Books { get; set; }


        #region Геттеры

        [NotMapped]
        public string GenrePath
        {
            get
            {
                // The counter stops the walk after about 100 levels, so a cycle in the parent
                // links cannot recurse forever.
                pathDepth = 0;
                List<string> lst = new List<string>();
                lst.Add(this.Name);
                GetGenrePath(this, lst);
                // Root first, e.g. "Fiction > Fantasy > Epic".
                return String.Join(" > ", lst);
            }
        }
        private int pathDepth;

        /// <summary>
        /// Each ancestor is inserted at index 0, so the root ends up first. For Epic under Fantasy
        /// under Fiction, the list goes [Epic], then [Fantasy, Epic], then [Fiction, Fantasy,
        /// Epic]. pathDepth is shared between calls, so GenrePath must reset it before each walk.
        /// </summary>
        private void GetGenrePath(Genre genre, IList<string> list)
        {
            if (pathDepth > 100) return;
            if (genre.ParentGenre != null)
            {
                list.Insert(0, genre.ParentGenre.Name);
                pathDepth++;
                GetGenrePath(genre.ParentGenre, list);
            }
        }


        public List<Genre> GetChildGenres()
        {
            // The counter stops after about 1000 visited nodes, guarding against cycles; the list
            // starts with this genre.
            visitedCount = 0;
            var list = new List<Genre>();
            GetSubNodes(this, list);
            return list;
        }

        private int visitedCount;

        /// <summary>
        /// Works depth-first in pre-order, adding a node before its children. For a root with
        /// children A (which has child A1) and B, the result is [root, A, A1, B]. Once visitedCount
        /// passes 1000, further nodes are dropped without notice, so the list can be partial.
        /// </summary>
        private void GetSubNodes(Genre genre, List<Genre> listSubGenres)
        {
            if (visitedCount > 1000) return;
            listSubGenres.Add(genre);
            foreach (var subGenre in genre.SubGenre)
            {
                visitedCount++;
                GetSubNodes(subGenre, listSubGenres);
            }

        }


        /// <summary>
        /// Notifies only when the value actually changes, so re-setting the same state from a
        /// binding raises no event.
        /// </summary>
        [NotMapped]
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (value != isExpanded)
                {
                    isExpanded = value;
                    this.RaisePropertyChanged("IsExpanded");
                }
            }
        }

        private bool isSelected;

        [NotMapped]
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value != isSelected)
                {
                    isSelected = value;
                    this.RaisePropertyChanged("IsSelected");
                }
            }
        }

        private bool isExpanded2;
        [NotMapped]
        public bool IsExpanded2
        {
            get { return isExpanded2; }
            set
            {
                if (value != isExpanded2)
                {
                    isExpanded2 = value;
                    this.RaisePropertyChanged("IsExpanded2");
                }
            }
        }




        /// <summary>
        /// Null means the count has not been computed since creation or the last Refresh.
        /// </summary>
        private int? booksCount;
        [NotMapped]
        public int BooksCount
        {
            get
            {
                if (!booksCount.HasValue)
                {
                    // Cached after the first read; the count is taken from the repository copy,
                    // and a genre missing there counts 0. Refresh clears it.
                    var item = ApplicationController.Container.GetExportedValue<IEntityService>().GenresRepository.GetById(this.GenreId);
                    booksCount = item != null ? DataBaseController.CountGenreBooks(item) : 0;
                }
                return booksCount.Value;
            }
        }

        #endregion 


        /// <summary>
        /// Also raises GenreId and Name so every binding on this node reads the current values
        /// again. The next read of BooksCount goes back to the repository.
        /// </summary>
        public void Refresh()
        {
            booksCount = null;
            RaisePropertyChanged("BooksCount");
            RaisePropertyChanged("GenreId");
            RaisePropertyChanged("GenrePath");
            RaisePropertyChanged("Name");
        }

        /// <summary>
        /// Adds a "Genre: " prefix, so for example "Genre: Fantasy". Display code that needs the
        /// bare name should use Name or GenrePath instead.
        /// </summary>
        public override string ToString()
        {
            return "Genre: " + Name;
        }
    }
}
