// Stand-in for the web-search site plugin of google.com (ISitePlugin): web sites can't be reached here, so this plugin
// searches the small catalogue file beside it (SitePluginCatalogue.xml) by title, author, ISBN or Google id, as the site
// searches its books.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SoltaRia.Common;

namespace LocalCatalogue
{
    [Export(typeof(ISitePlugin))]
    public class CatalogueSitePlugin : ISitePlugin
    {
        private static readonly string CataloguePath = Path.Combine(Path.GetDirectoryName(typeof(CatalogueSitePlugin).Assembly.Location), "SitePluginCatalogue.xml");

        private readonly List<WebBook> webBooks = new List<WebBook>();

        public string Name => "LocalCatalogue";

        public string Site => "google.com";

        public string SiteName => "Local catalogue";

        public string Country => string.Empty;

        public byte[] Icon => null;

        public bool IsChecked { get; set; } = true;

        public IEnumerable<WebBook> WebBooks => webBooks;

        /// <summary>
        /// Lists the books whose Google id is the text, whose ISBN-10 or ISBN-13 is the text (hyphens and spaces ignored),
        /// or whose title and authors hold every word of it; like a site's result page, the list gives the short record.
        /// </summary>
        public void Search(string text)
        {
            webBooks.Clear();
            var words = (text ?? string.Empty).ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            var isbn = new string(text.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
            foreach (var book in Catalogue())
            {
                var names = ((string)book.Element("title") + " " + string.Join(" ", book.Elements("author").Select(a => a.Value))).ToLowerInvariant();
                if (text == (string)book.Element("googleid") || isbn == (string)book.Element("isbn10") || isbn == (string)book.Element("isbn13") || words.All(names.Contains))
                {
                    webBooks.Add(new WebBook
                    {
                        Title = (string)book.Element("title"),
                        ISBN10 = (string)book.Element("isbn10"),
                        ISBN13 = (string)book.Element("isbn13"),
                        Publisher = (string)book.Element("publisher"),
                        GoogleID = (string)book.Element("googleid"),
                        Identifier = (string)book.Element("googleid"),
                        BaseAuthors = book.Elements("author").Select(a => new BaseAuthor(a.Value)).ToList()
                    });
                }
            }
        }

        /// <summary>
        /// Completes a listed book with the rest of its catalogue record, found by its ISBN-13.
        /// </summary>
        public void FillWebBook(WebBook webBook)
        {
            var book = Catalogue().FirstOrDefault(b => (string)b.Element("isbn13") == webBook.ISBN13);
            if (book == null)
            {
                return;
            }
            webBook.PublishedDate = (string)book.Element("published");
            webBook.NumberOfPagesString = (string)book.Element("pages");
            webBook.Language = (string)book.Element("language");
            webBook.Format = (string)book.Element("format");
            webBook.Description = (string)book.Element("description");
            webBook.Genres = book.Elements("genre").Select(g => g.Value).ToList();
            webBook.Tags = book.Elements("tag").Select(t => t.Value).ToList();
        }

        private static IEnumerable<XElement> Catalogue()
        {
            return XDocument.Load(CataloguePath).Root.Elements("book");
        }
    }
}
