/*
 * Defines the library explorer panes. Each is an exported view model that hands BasePaneViewModel
 * a factory, and that factory builds the pane's nodes from IEntityService's books each time the
 * nodes are needed. Most panes call Group with a key selector and a naming function, so a book
 * appears under every key it yields. Genres builds a recursive tree, Duplicates and Location nest
 * Group results under parent nodes, and Queries turns NodeType fields into filter nodes. The sort
 * flags from IUserSettingsService are read inside the factory, so a changed direction shows after
 * the next Refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Waf.Applications;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.GALRILOR.Domain;
using SoltaRia.GALRILOR.Resources;

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    [Export]
    public class PublishersPaneViewModel : BasePaneViewModel
    {
        /// <summary>
        /// Each book yields its single publisher. A book without one yields null, which Group
        /// skips, so that book appears under no node.
        /// </summary>
        [ImportingConstructor]
        public PublishersPaneViewModel([Import(typeof(IPaneView))] IView view, IEntityService entities, IUserSettingsService settings)
            : base(view, () => Group(entities.Books, b => new[] { b.Publisher }, p => p.Name, settings.IsPublishersSortingAsc))
        {
        }
    }

    [Export]
    public class SeriesPaneViewModel : BasePaneViewModel
    {
        [ImportingConstructor]
        public SeriesPaneViewModel([Import(typeof(IPaneView))] IView view, IEntityService entities, IUserSettingsService settings)
            : base(view, () => Group(entities.Books, b => new[] { b.Series }, s => s.Name, settings.IsSeriesSortingAsc))
        {
        }
    }

    [Export]
    public class TagsPaneViewModel : BasePaneViewModel
    {
        [ImportingConstructor]
        public TagsPaneViewModel([Import(typeof(IPaneView))] IView view, IEntityService entities, IUserSettingsService settings)
            : base(view, () => Group(entities.Books, b => b.Tags, t => t.Name, settings.IsTagsSortingAsc))
        {
        }
    }

    [Export]
    public class AuthorsPaneViewModel : BasePaneViewModel
    {
        [ImportingConstructor]
        public AuthorsPaneViewModel([Import(typeof(IPaneView))] IView view, IEntityService entities, IUserSettingsService settings)
            : base(view, () => Group(entities.Books, b => b.Authors, a => a.FullNameReverse, settings.IsAuthorSortingAsc))
        {
        }
    }

    /// <summary>
    /// The genres as a tree by ParentGenreId (a genre whose parent is not in the library is a
    /// root); a node holds the books of its genre and of its subgenres.
    /// </summary>
    [Export]
    public class GenresPaneViewModel : BasePaneViewModel
    {
        [ImportingConstructor]
        public GenresPaneViewModel([Import(typeof(IPaneView))] IView view, IEntityService entities, IUserSettingsService settings)
            : base(view, () => Tree(entities.Genres.ToList(), entities.Books, settings.IsGenresSortingAsc))
        {
        }

        private static List<PaneNode> Tree(List<Genre> genres, IEnumerable<Book> books, bool ascending)
        {
            // Only parents found in this set count. A ParentGenreId that points at a genre not in
            // the list is treated as null, so that genre becomes a root.
            var ids = new HashSet<Guid>(genres.Select(g => g.GenreId));
            List<PaneNode> Level(Guid? parentId)
            {
                // Example: with A (no parent), B (parent A) and C (parent X, where X is not in the
                // list), Level(null) returns A and C, and Level(A) returns B.
                return Sort(genres.Where(g => (g.ParentGenreId.HasValue && ids.Contains(g.ParentGenreId.Value) ? g.ParentGenreId : null) == parentId).Select(g =>
                {
                    var children = Level(g.GenreId);
                    // The children are built first so that their books can be added to this node.
                    // PaneNode drops duplicate books, so if A has books 1 and 2 and its child B
                    // has books 2 and 3, A's Count is 3.
                    var node = new PaneNode(g.Name, g, books.Where(b => b.Genres.Any(x => x.GenreId == g.GenreId)).Concat(children.SelectMany(c => c.Books)));
                    node.Children.AddRange(children);
                    return node;
                }), ascending);
            }
            return Level(null);
        }
    }

    [Export]
    public class TitlesPaneViewModel : BasePaneViewModel
    {
        /// <summary>
        /// Each book yields at most one key, the upper-cased first character of its trimmed title,
        /// so a null or blank title yields none. Char keys compare, so the nodes sort by character.
        /// </summary>
        [ImportingConstructor]
        public TitlesPaneViewModel([Import(typeof(IPaneView))] IView view, IEntityService entities)
            : base(view, () => Group(entities.Books, b => (b.Title ?? "").Trim().Take(1).Select(char.ToUpper), c => c.ToString()))
        {
        }
    }

    [Export]
    public class YearsPaneViewModel : BasePaneViewModel
    {
        /// <summary>
        /// A year that is not above zero is filtered out. The int keys compare, so the nodes sort
        /// numerically: 999 comes before 2001, although as text it would sort after it.
        /// </summary>
        [ImportingConstructor]
        public YearsPaneViewModel([Import(typeof(IPaneView))] IView view, IEntityService entities)
            : base(view, () => Group(entities.Books, b => new[] { b.Year }.Where(y => y > 0), y => y.ToString()))
        {
        }
    }

    [Export]
    public class ExtensionPaneViewModel : BasePaneViewModel
    {
        /// <summary>
        /// There is one key per file, lowercased so that .PDF and .pdf share a node. A file without
        /// an extension gives an empty key, which Group drops. A book with two PDF files is listed
        /// once because PaneNode removes duplicates.
        /// </summary>
        [ImportingConstructor]
        public ExtensionPaneViewModel([Import(typeof(IPaneView))] IView view, IEntityService entities)
            : base(view, () => Group(entities.Books, b => b.BookFiles.Select(f => Path.GetExtension(f.Path ?? "").ToLowerInvariant()), e => e))
        {
        }
    }

    /// <summary>
    /// The books added today, yesterday, in the last week, month and year (by DateAdd).
    /// </summary>
    [Export]
    public class HistoryPaneViewModel : BasePaneViewModel
    {
        /// <summary>
        /// The keys are NodeType enum values, which compare, so the nodes are ordered by enum value
        /// rather than by the localized names. Any other value is named as the last year.
        /// </summary>
        [ImportingConstructor]
        public HistoryPaneViewModel([Import(typeof(IPaneView))] IView view, IEntityService entities)
            : base(view, () => Group(entities.Books, b => Periods(b.DateAdd), t => t switch
            {
                NodeType.Today => Strings.Today,
                NodeType.Yesterday => Strings.Yesterday,
                NodeType.LastWeek => Strings.Lastweek,
                NodeType.LastMonth => Strings.Lastmonth,
                _ => Strings.Lastyear
            }))
        {
        }

        /// <summary>
        /// The periods are cumulative: a book added today also yields LastWeek, LastMonth and
        /// LastYear, but not Yesterday. A null date fails every lifted comparison, so that book
        /// yields nothing.
        /// </summary>
        private static IEnumerable<NodeType> Periods(DateTime? added)
        {
            var today = DateTime.Today;
            if (added >= today) yield return NodeType.Today;
            if (added >= today.AddDays(-1) && added < today) yield return NodeType.Yesterday;
            if (added >= today.AddDays(-7)) yield return NodeType.LastWeek;
            if (added >= today.AddMonths(-1)) yield return NodeType.LastMonth;
            if (added >= today.AddYears(-1)) yield return NodeType.LastYear;
        }
    }

    [Export]
    public class RatingPaneViewModel : BasePaneViewModel
    {
        /// <summary>
        /// A missing rating counts as 0. The key is Rating0 offset by the rating, so a rating of 3
        /// gives Rating0 + 3, and that node is named 3.
        /// </summary>
        [ImportingConstructor]
        public RatingPaneViewModel([Import(typeof(IPaneView))] IView view, IEntityService entities)
            : base(view, () => Group(entities.Books, b => new[] { NodeType.Rating0 + (b.Rating ?? 0) }, t => (t - NodeType.Rating0).ToString()))
        {
        }
    }

    [Export]
    public class FormatPaneViewModel : BasePaneViewModel
    {
        [ImportingConstructor]
        public FormatPaneViewModel([Import(typeof(IPaneView))] IView view, IEntityService entities)
            : base(view, () => Group(entities.Books, b => new[] { b.Format }, f => f))
        {
        }
    }

    [Export]
    public class LanguagesPaneViewModel : BasePaneViewModel
    {
        [ImportingConstructor]
        public LanguagesPaneViewModel([Import(typeof(IPaneView))] IView view, IEntityService entities)
            : base(view, () => Group(entities.Books, b => new[] { b.Language }, l => l))
        {
        }
    }

    /// <summary>
    /// A root per kind (ISBN-13, ISBN-10, title, file name, MD5) holding the groups of two or more
    /// books that share one value.
    /// </summary>
    [Export]
    public class DuplicatesPaneViewModel : BasePaneViewModel
    {
        /// <summary>
        /// The five roots are built in this fixed order with no Sort, even when a kind has no
        /// duplicates. Such a root has no children and a Count of 0.
        /// </summary>
        [ImportingConstructor]
        public DuplicatesPaneViewModel([Import(typeof(IPaneView))] IView view, IEntityService entities)
            : base(view, () => new[]
            {
                Root(Strings.ISBN13, NodeType.DuplicateISBN13Root, entities.Books, b => new[] { b.ISBN13 }),
                Root(Strings.ISBN10, NodeType.DuplicateISBN10Root, entities.Books, b => new[] { b.ISBN10 }),
                Root(Strings.Title, NodeType.DuplicateTitleRoot, entities.Books, b => new[] { b.Title }),
                Root(Strings.FileName, NodeType.DuplicateFileRoot, entities.Books, b => b.BookFiles.Select(f => Path.GetFileName(f.Path))),
                Root("MD5", NodeType.DuplicateMD5Root, entities.Books, b => b.BookFiles.Select(f => f.MD5))
            })
        {
        }

        private static PaneNode Root(string name, NodeType type, IEnumerable<Book> books, Func<Book, IEnumerable<string>> keys)
        {
            // Only keys shared by two or more distinct books remain. String keys match exactly, so
            // titles that differ only in case form separate groups. One book with two files of the
            // same name counts once and never forms a group alone.
            var groups = Group(books, keys, k => k).Where(n => n.Count > 1).ToList();
            // The root holds the books of all its groups, deduplicated, so a book in several
            // groups counts once in the root.
            var root = new PaneNode(name, type, groups.SelectMany(n => n.Books));
            root.Children.AddRange(groups);
            return root;
        }
    }

    /// <summary>
    /// The saved queries: each NodeType with a LocalizableDescription, shown by it.
    /// </summary>
    [Export]
    public class QueriesPaneViewModel : BasePaneViewModel
    {
        /// <summary>
        /// Only NodeType fields marked with LocalizableDescription become nodes, and they are not
        /// sorted. The enum value is each node's key, so SelectViewItem can find a query by its
        /// NodeType.
        /// </summary>
        [ImportingConstructor]
        public QueriesPaneViewModel([Import(typeof(IPaneView))] IView view, IEntityService entities)
            : base(view, () => typeof(NodeType).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.IsDefined(typeof(LocalizableDescriptionAttribute), false))
                .Select(f => new PaneNode(f.GetCustomAttribute<LocalizableDescriptionAttribute>().Description, f.GetValue(null),
                    entities.Books.Where(Query((NodeType)f.GetValue(null))))))
        {
        }

        /// <summary>
        /// A NodeType with no case here gets a filter that matches no book, so its node shows a
        /// Count of 0. BookFileNotExists checks the file system each time the nodes are built.
        /// </summary>
        private static Func<Book, bool> Query(NodeType type) => type switch
        {
            NodeType.WithoutGenre => b => b.Genres.Count == 0,
            NodeType.WithoutPublisher => b => b.Publisher == null,
            NodeType.WithoutSeries => b => b.Series == null,
            NodeType.WithoutFrontCover => b => string.IsNullOrEmpty(b.FrontCover),
            NodeType.WithoutBackCover => b => string.IsNullOrEmpty(b.BackCover),
            NodeType.WithoutBookFile => b => b.BookFiles.Count == 0,
            NodeType.BookFileNotExists => b => b.BookFiles.Any(f => !File.Exists(f.BookLocation)),
            NodeType.WithoutISBN10 => b => string.IsNullOrEmpty(b.ISBN10),
            NodeType.WithoutISBN13 => b => string.IsNullOrEmpty(b.ISBN13),
            NodeType.WithoutAuthors => b => b.Authors.Count == 0,
            NodeType.WithoutThumbs => b => b.Thumb == null,
            NodeType.WithoutTags => b => b.Tags.Count == 0,
            NodeType.WithoutDescription => b => string.IsNullOrEmpty(b.Description),
            NodeType.WithoutTOC => b => string.IsNullOrEmpty(b.TOC),
            NodeType.WithoutPrice => b => string.IsNullOrEmpty(b.Price),
            _ => b => false
        };
    }

    /// <summary>
    /// The drives of the book files, each with the folders that hold them.
    /// </summary>
    [Export]
    public class LocationPaneViewModel : BasePaneViewModel
    {
        /// <summary>
        /// The top level groups books by the Drive of each file and names each node by DriveName.
        /// Each drive node then gets child nodes that group its own books by the folders of its
        /// files on that drive.
        /// </summary>
        [ImportingConstructor]
        public LocationPaneViewModel([Import(typeof(IPaneView))] IView view, IEntityService entities)
            : base(view, () => Group(entities.Books, b => b.BookFiles.Select(f => f.Drive), d => d.DriveName).Select(n =>
            {
                // Because Item is typed object, == compares references here. A book with files on
                // two drives appears under both, but under each drive only the folders on that
                // drive are listed. A root path has a null directory name, which Group skips.
                n.Children.AddRange(Group(n.Books, b => b.BookFiles.Where(f => f.Drive == n.Item && f.BookLocation.Length > 0)
                    .Select(f => Path.GetDirectoryName(f.BookLocation)), d => d));
                return n;
            }))
        {
        }
    }
}
