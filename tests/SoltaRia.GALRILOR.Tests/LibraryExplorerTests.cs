/*
 * Tests the library explorer view model inside a MEF container. Each test builds a fresh container
 * with fake views, seeds the entity service with books, resolves the explorer, then switches panes
 * with string keys. It reads back either node names with counts or the books of a selected node.
 * The container lives in the static ApplicationController.Container, so each call to Explorer
 * replaces the one a previous test left there.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Waf.Applications;
using SoltaRia.GALRILOR.Applications;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.ViewModels;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.GALRILOR.Domain;
using Xunit;

namespace SoltaRia.GALRILOR.Tests
{
    public class LibraryExplorerTests
    {
        /// <summary>
        /// This part has no PartCreationPolicy, so it falls back to MEF's default, which lets one
        /// instance serve every import; the fake only needs to hold a DataContext.
        /// </summary>
        [Export(typeof(ILibraryExplorerView))]
        public class FakeExplorerView : ILibraryExplorerView
        {
            public object DataContext { get; set; }
        }

        /// <summary>
        /// Stands for IPaneView, whose WPF members Mono can't load; the panes take their view as IView.
        /// </summary>
        [Export(typeof(IPaneView)), PartCreationPolicy(CreationPolicy.NonShared)]
        public class FakePaneView : IView
        {
            public object DataContext { get; set; }
        }

        /// <summary>
        /// Combines the test catalog with the two fake views into a new container. The given books
        /// go into the entity service before the explorer is resolved, so the explorer is built
        /// over a library that already holds them.
        /// </summary>
        private static LibraryExplorerViewModel Explorer(params Book[] books)
        {
            ApplicationController.Container = new CompositionContainer(new AggregateCatalog(TestContainer.Create().Catalog,
                new TypeCatalog(typeof(FakeExplorerView), typeof(FakePaneView))));
            var entities = ApplicationController.Container.GetExportedValue<IEntityService>();
            foreach (var book in books)
            {
                entities.Books.Add(book);
            }
            return ApplicationController.Container.GetExportedValue<LibraryExplorerViewModel>();
        }

        /// <summary>
        /// Switches to the pane named by the key and flattens its top-level nodes to "Name Count"
        /// strings, so a publisher with two books gives "Alpha 2"; child nodes are left out.
        /// </summary>
        private static string[] Nodes(LibraryExplorerViewModel explorer, string pane)
        {
            explorer.SetPane.Execute(pane);
            return explorer.CurrentPaneViewModel.Nodes.Select(n => n.Name + " " + n.Count).ToArray();
        }

        [Fact]
        public void PanesListTheNodesWithTheirCountsAndASelectedNodeGivesItsBooks()
        {
            // Alpha publishes One and Two, Beta publishes Three; Smith wrote One and Two, Jones
            // only Two; One and Three share 2001 and Two alone is 2003.
            var alpha = new Publisher { Name = "Alpha" };
            var smith = new Author { LastName = "Smith", FirstName = "Ann" };
            var one = new Book { Title = "One", Publisher = alpha, Year = 2001 };
            var two = new Book { Title = "Two", Publisher = alpha, Year = 2003 };
            var three = new Book { Title = "Three", Publisher = new Publisher { Name = "Beta" }, Year = 2001 };
            one.Authors.Add(smith);
            two.Authors.Add(smith);
            two.Authors.Add(new Author { LastName = "Jones" });
            var explorer = Explorer(one, two, three);

            Assert.Equal(new[] { "Alpha 2", "Beta 1" }, Nodes(explorer, "pub"));
            // Selection goes by the domain object itself, and SelectedItem is then the pane node
            // that wraps it, so its Books are Alpha's two.
            explorer.SelectItem(alpha);
            Assert.Equal(new[] { one, two }, ((PaneNode)explorer.SelectedItem).Books);
            // An author without a first name shows only the last name, while Smith shows "Smith,
            // Ann" with a count of 2 for One and Two; Jones comes before Smith.
            Assert.Equal(new[] { "Jones 1", "Smith, Ann 2" }, Nodes(explorer, "auth"));
            Assert.Equal(new[] { "2001 2", "2003 1" }, Nodes(explorer, "years"));
            // Years are selected by their int value; 2001 gathers One and Three in library order.
            explorer.SelectItem(2001);
            Assert.Equal(new[] { one, three }, ((PaneNode)explorer.SelectedItem).Books);
            explorer.ClearSelection();
            Assert.Null(explorer.SelectedItem);
        }

        [Fact]
        public void DuplicatesPaneFindsTwoBooksWithOneIsbn13()
        {
            // First and Second share one ISBN-13 and Third has another, so exactly one duplicate
            // group is expected; all three titles differ, so the title root stays empty.
            var first = new Book { Title = "First", ISBN13 = "9780306406157" };
            var second = new Book { Title = "Second", ISBN13 = "9780306406157" };
            var explorer = Explorer(first, second, new Book { Title = "Third", ISBN13 = "9781861972712" });

            explorer.SetPane.Execute("dupl");
            var roots = explorer.CurrentPaneViewModel.Nodes;
            // Assert.Single fails unless the ISBN root holds exactly one group node, which rules
            // out a group for Third's lone ISBN.
            var group = Assert.Single(roots.Single(n => Equals(n.Item, NodeType.DuplicateISBN13Root)).Children);
            Assert.Equal(new[] { first, second }, group.Books);
            Assert.Empty(roots.Single(n => Equals(n.Item, NodeType.DuplicateTitleRoot)).Children);
        }

        [Fact]
        public void SetPaneKeepsTheSelectedPaneIndexAndASaveResetsTheOpenedPanes()
        {
            var explorer = Explorer(new Book { Title = "One", Year = 2001 });
            // Init runs before the index is set, so the 6 written afterwards must still be in the
            // user settings service once SetPane has moved to the authors pane.
            explorer.Init();
            explorer.SelectedPaneIndex = 6;
            Assert.Equal(new[] { "2001 1" }, Nodes(explorer, "years"));
            explorer.SelectItem(2001);
            explorer.SetPane.Execute("auth");

            Assert.IsType<AuthorsPaneViewModel>(explorer.CurrentPaneViewModel);
            Assert.Equal(6, ApplicationController.Container.GetExportedValue<IUserSettingsService>().SelectedPaneIndex);
            // The book is added straight to the entity service and Save is called. The years pane
            // then counts both 2001 books, so 1 becomes 2, and the node selected earlier is no
            // longer selected.
            ApplicationController.Container.GetExportedValue<IEntityService>().Books.Add(new Book { Title = "Two", Year = 2001 });
            ApplicationController.Container.GetExportedValue<IEntityController>().Save();
            Assert.Equal(new[] { "2001 2" }, Nodes(explorer, "years"));
            Assert.Null(explorer.CurrentPaneViewModel.SelectedNode);
        }
    }
}
