/*
 * Tests the web search, found-book edit and bulk web update view models against the single plugin
 * the test container provides and a local OtherSite plugin whose detail fetch always throws. Each
 * test rebuilds ApplicationController.Container before resolving anything. Commands go through
 * Run, which installs CatchingContext as the current synchronization context: posted continuations
 * then run inline, and any exception they throw is kept for the asserts. NonShared fake views
 * stand in for each page and dialog. The Messages class from ExportAndEditTests replaces the
 * message service, so shown errors can be read back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Waf.Applications.Services;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.ViewModels;
using SoltaRia.GALRILOR.Applications.ViewModels.WebSearch;
using SoltaRia.GALRILOR.Applications.ViewModels.WebUpdate;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.GALRILOR.Applications.Views.WebSearchRootView;
using SoltaRia.GALRILOR.Applications.Views.WebUpdate;
using SoltaRia.GALRILOR.Domain;
using Xunit;

namespace SoltaRia.GALRILOR.Tests
{
    public class WebSearchTests
    {
        /// <summary>
        /// There is one context per test instance. Error holds the exception from the latest post
        /// that threw.
        /// </summary>
        private readonly CatchingContext context = new CatchingContext();

        [Fact]
        public void StandInPluginFromThePluginsFolderFindsCatalogueBooksByIsbnAndTitle()
        {
            ApplicationController.Container = TestContainer.Create();
            // Single also asserts there is exactly one site plugin. It is searched by a hyphenated
            // ISBN and then by a title phrase, and after each search WebBooks holds just the
            // match.
            var plugin = ApplicationController.Container.GetExportedValue<PluginController>().SitePlugins.Single();

            plugin.Search("978-0-441-17271-9");
            Assert.Equal("Dune", plugin.WebBooks.Single().Title);
            plugin.Search("Prejudice and Pride");
            Assert.Equal("9780141439518", plugin.WebBooks.Single().ISBN13);
        }

        [Fact]
        public void SearchListsWhatTheCheckedPluginsFind()
        {
            var search = WebSearch(out var other);

            // Run returns once IsBusy drops, once an exception is caught, or after ten seconds.
            Run(search.Search.Execute, () => !search.IsBusy);

            Assert.Equal(new[] { "Pride and Prejudice", "Emma" }, search.WebBooks.Select(b => b.Title));
            Assert.All(search.WebBooks, b => Assert.Equal("LocalCatalogue", b.Plugin.Name));
            // OtherSite stays unchecked, so it is never searched and none of the results come from
            // it.
            Assert.Equal(0, other.Searches);
            Assert.IsType<ResultsPage>(search.ActiveView);
        }

        [Fact]
        public void SavingAFoundBookIsRefusedBelowTheBasicEdition()
        {
            var search = WebSearch(out _);
            Run(search.Search.Execute, () => !search.IsBusy);
            var library = ApplicationController.Container.GetExportedValue<IEntityService>();

            // Here done never returns true, so Run waits for the caught exception or the full ten
            // seconds.
            Run(() => search.SaveBook.Execute(search.WebBooks[0]), () => false);

            // The refusal sends the user to the shell's buy-now page (the tests compose no shell).
            Assert.Contains(nameof(ShellViewModel), context.Error.Message);
            // After the refusal the library is empty, and the two results and the results page are
            // unchanged.
            Assert.Empty(library.Books);
            Assert.Equal(2, search.WebBooks.Count);
            Assert.IsType<ResultsPage>(search.ActiveView);
        }

        [Fact]
        public void AFoundBookIsFilledEditedAndTakenToTheEditionCheckBeforeUpdatingTheLibraryBook()
        {
            var search = WebSearch(out _);
            var book = new Book { Title = "Emma" };
            // With a library book set and transfer mode on, each found book must carry that same
            // instance as BookTransfer.
            search.Book = book;
            search.IsTransferMode = true;
            Run(search.Search.Execute, () => !search.IsBusy);
            var found = search.WebBooks.Single(b => b.Title == "Emma");
            Assert.Same(book, found.BookTransfer);

            // Viewing a result fills it and opens BookPage, whose data context is the edit view
            // model. Removing Classics there is expected to reach found.WebBook.Genres once Update
            // runs.
            Run(() => search.ViewBook.Execute(found), () => !search.IsBusy);
            var edit = Assert.IsType<EditWebBookViewModel>(Assert.IsType<BookPage>(search.ActiveView).DataContext);
            Assert.Equal("474", edit.WebBook.NumberOfPagesString);
            edit.Genres.Remove("Classics");

            // Update writes the edited genres back and then ends at the same missing shell as the
            // save test.
            Run(() => search.Update.Execute(null), () => false);

            Assert.Equal(new[] { "Fiction" }, found.WebBook.Genres);
            Assert.Contains(nameof(ShellViewModel), context.Error.Message);
        }

        [Fact]
        public void AfterSearchingAnAuthorFromABookBackFromTheNextBookReturnsToTheResults()
        {
            var search = WebSearch(out _);
            Run(search.Search.Execute, () => !search.IsBusy);
            Run(() => search.ViewBook.Execute(search.WebBooks[0]), () => !search.IsBusy);

            // The author search is started from a book page. Opening another result and then going
            // back must land on the results page.
            Run(() => search.SearchAuthor.Execute(new BaseAuthor("austen")), () => !search.IsBusy);
            Run(() => search.ViewBook.Execute(search.WebBooks[1]), () => !search.IsBusy);
            search.Back.Execute(null);

            Assert.IsType<ResultsPage>(search.ActiveView);
        }

        [Fact]
        public void ABookWhoseDetailsFailToLoadLeavesTheResultsOpenForAnotherTry()
        {
            var search = WebSearch(out var other);
            // Checking OtherSite puts its Other result in the list, and filling that result throws
            // WebException.
            other.IsChecked = true;
            Run(search.Search.Execute, () => !search.IsBusy);

            Run(() => search.ViewBook.Execute(search.WebBooks.Single(b => b.Title == "Other")), () => !search.IsBusy);

            // The WebException is shown through the message service instead of escaping the
            // handler, and the results stay open.
            Assert.Null(context.Error);
            Assert.Equal("Other can't be reached", ((ExportAndEditTests.Messages)ApplicationController.Container.GetExportedValue<IMessageService>()).Errors.Single());
            Assert.IsType<ResultsPage>(search.ActiveView);
        }

        [Fact]
        public void BulkUpdateFillsTheBooksTheSiteFindsAndDropsThemFromTheList()
        {
            ApplicationController.Container = TestContainer.Create(typeof(UpdatePage), typeof(ProgressPage), typeof(Dialog));
            var settings = ApplicationController.Container.GetExportedValue<IUserSettingsService>();
            // These settings fill missing data, drop updated books from the list and copy page
            // counts. The plugin finds dune, which gets 535 pages. It does not find unlisted,
            // which keeps its 12 pages and stays in the list.
            settings.IsUpdateMissingData = settings.IsDeleteBookAfterUpdate = settings.IsPagesTransfer = true;
            var dune = new Book { Title = "Dune", ISBN13 = "9780441172719" };
            var unlisted = new Book { Title = "Unlisted", ISBN13 = "9780306406157", Pages = 12 };
            var update = ApplicationController.Container.GetExportedValue<WebUpdateRootViewModel>();
            // Index 0 is the container's own plugin; ShowDialog hands over the books to update.
            update.SelectedIndexPlugin = 0;
            update.ShowDialog(null, new[] { dune, unlisted });

            Run(() => update.UpdateAll.Execute(null), () => !update.IsBusy);

            Assert.Equal(535, dune.Pages);
            Assert.Equal(12, unlisted.Pages);
            Assert.Equal(new[] { unlisted }, update.Books);
        }

        [Fact]
        public void BulkUpdateEndsOnItsStartPageWhenTheSiteFails()
        {
            ApplicationController.Container = TestContainer.Create(typeof(UpdatePage), typeof(ProgressPage), typeof(Dialog), typeof(ExportAndEditTests.Messages));
            ApplicationController.Container.GetExportedValue<PluginController>().SitePlugins.Add(new OtherSite());
            var update = ApplicationController.Container.GetExportedValue<WebUpdateRootViewModel>();
            // Index 1 is OtherSite, added after the container's plugin.
            update.SelectedIndexPlugin = 1;
            update.ShowDialog(null, new[] { new Book { Title = "Other" } });

            Run(() => update.UpdateAll.Execute(null), () => !update.IsBusy);

            // The WebException from FillWebBook reaches the message service, and the view is back
            // on UpdatePage.
            Assert.Null(context.Error);
            Assert.Equal("Other can't be reached", ((ExportAndEditTests.Messages)ApplicationController.Container.GetExportedValue<IMessageService>()).Errors.Single());
            Assert.IsType<UpdatePage>(update.ActiveView);
        }

        /// <summary>
        /// The web search over the stand-in plugin (checked) and a second site (not checked, its details unreachable),
        /// looking for "austen".
        /// </summary>
        private static WebSearchRootViewModel WebSearch(out OtherSite other)
        {
            // The fake pages, the dialog and Messages are added as exports on top of the
            // application's types.
            ApplicationController.Container = TestContainer.Create(typeof(ResultsPage), typeof(ProgressPage), typeof(BookPage), typeof(Dialog), typeof(ExportAndEditTests.Messages));
            var plugins = ApplicationController.Container.GetExportedValue<PluginController>().SitePlugins;
            // Single also asserts the container has exactly one plugin before the unchecked
            // OtherSite is added.
            plugins.Single().IsChecked = true;
            plugins.Add(other = new OtherSite());
            var search = ApplicationController.Container.GetExportedValue<WebSearchRootViewModel>();
            search.SearchText = "austen";
            return search;
        }

        /// <summary>
        /// Runs a command; its async handler continues at once on the context below, which keeps what it throws.
        /// </summary>
        private void Run(Action execute, Func<bool> done)
        {
            // The context is set on the calling thread each time, because an awaiting handler
            // captures the current context when the command starts.
            SynchronizationContext.SetSynchronizationContext(context);
            execute();
            // A timeout is not reported here; the asserts that follow fail instead.
            SpinWait.SpinUntil(() => done() || context.Error != null, TimeSpan.FromSeconds(10));
        }

        private class CatchingContext : SynchronizationContext
        {
            public Exception Error { get; private set; }

            /// <summary>
            /// Post runs the callback at once on the posting thread instead of queuing it. An
            /// exception is stored in Error and not rethrown.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state)
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Error = e;
                }
            }
        }

        /// <summary>
        /// Search only counts calls, and WebBooks always holds one book titled Other. FillWebBook
        /// always throws, giving the error text the tests expect.
        /// </summary>
        private class OtherSite : ISitePlugin
        {
            public int Searches { get; private set; }
            public string Name => "Other";
            public string Site => "Other";
            public string SiteName => "Other";
            public string Country => "Other";
            public byte[] Icon => null;
            public bool IsChecked { get; set; }
            public IEnumerable<WebBook> WebBooks => new[] { new WebBook { Title = "Other" } };
            public void Search(string text) => Searches++;
            public void FillWebBook(WebBook webBook) => throw new System.Net.WebException("Other can't be reached");
        }

        /// <summary>
        /// Base for the fake views: every method does nothing, and DataContext keeps what is set.
        /// </summary>
        public class View
        {
            public object DataContext { get; set; }
            public void FocusFirstControl() { }
            public void SelectFirstItem() { }
            public void ShowDialog(object owner) { }
            public void Close() { }
        }

        /// <summary>
        /// Each page exports one view interface as NonShared, so every import gets a new instance.
        /// </summary>
        [Export(typeof(IWebSearchView)), PartCreationPolicy(CreationPolicy.NonShared)]
        public class ResultsPage : View, IWebSearchView { }

        [Export(typeof(IWebSearchProgressView)), PartCreationPolicy(CreationPolicy.NonShared)]
        public class ProgressPage : View, IWebSearchProgressView { }

        [Export(typeof(ISearchWebBookView)), PartCreationPolicy(CreationPolicy.NonShared)]
        public class BookPage : View, ISearchWebBookView { }

        [Export(typeof(IWebUpdateView)), PartCreationPolicy(CreationPolicy.NonShared)]
        public class UpdatePage : View, IWebUpdateView { }

        /// <summary>
        /// Dialog serves as both the search root window and the update root window.
        /// </summary>
        [Export(typeof(IWebSearchRootWindow)), Export(typeof(IWebUpdateRootWindow)), PartCreationPolicy(CreationPolicy.NonShared)]
        public class Dialog : View, IWebSearchRootWindow, IWebUpdateRootWindow { }

        [Fact]
        public void EndingTheEditOfAFoundBookGivesItsDescriptionAndContentsBackAsHtml()
        {
            // Description and TOC are set as HTML, and EndEdit must give them back unchanged.
            var found = new WebBookViewModel(new WebBook { Description = "<p>A desert planet</p>", TOC = "<p>Book one</p>" });

            new EditWebBookViewModel(new BookPage(), found).EndEdit();

            Assert.Equal("<p>A desert planet</p>", found.WebBook.Description);
            Assert.Equal("<p>Book one</p>", found.WebBook.TOC);
        }
    }
}
