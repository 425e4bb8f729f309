using System;
using System.Collections.Generic;
using System.Linq;

namespace SoltaRia.Common
{
    /// <summary>
    /// An author as a site or an import file names it.
    /// </summary>
    public class BaseAuthor
    {
        public BaseAuthor()
        {
        }

        public BaseAuthor(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A book found by a site plugin. Values are kept as the site gives them; LargeImage and
    /// BackImage hold image addresses or paths.
    /// </summary>
    public class WebBook : ICloneable
    {
        public string Title { get; set; }
        public string ISBN10 { get; set; }
        public string ISBN13 { get; set; }
        public string Publisher { get; set; }
        public byte[] PublisherImage { get; set; }
        public string Series { get; set; }
        public string NumberOfPagesString { get; set; }
        public string Rating { get; set; }
        public string Description { get; set; }
        public string TOC { get; set; }
        public string Format { get; set; }
        public string Edition { get; set; }
        public string FormatedPrice { get; set; }
        public string Language { get; set; }
        public string PublishedDate { get; set; }
        public string Weight { get; set; }
        public string DetailUrl { get; set; }
        public string LCCN { get; set; }
        public string ASIN { get; set; }
        public string GoogleID { get; set; }
        public string Identifier { get; set; }
        public string LcCall { get; set; }
        public string Dewey { get; set; }
        public string Length { get; set; }
        public string Height { get; set; }
        public string Width { get; set; }
        public string LargeImage { get; set; }
        public string BackImage { get; set; }
        public byte[] ThumbBytes { get; set; }
        public List<BaseAuthor> BaseAuthors { get; set; } = new List<BaseAuthor>();
        public List<string> Genres { get; set; } = new List<string>();
        public List<string> Tags { get; set; } = new List<string>();

        /// <summary>
        /// Copy whose lists can be edited without touching this book.
        /// </summary>
        public object Clone()
        {
            var copy = (WebBook)MemberwiseClone();
            copy.BaseAuthors = BaseAuthors.Select(a => new BaseAuthor(a.Name)).ToList();
            copy.Genres = new List<string>(Genres);
            copy.Tags = new List<string>(Tags);
            return copy;
        }
    }

    /// <summary>
    /// A web site searched for books: Search fills WebBooks, FillWebBook completes one result.
    /// </summary>
    public interface ISitePlugin
    {
        string Name { get; }
        string Site { get; }
        string SiteName { get; }
        string Country { get; }
        byte[] Icon { get; }
        bool IsChecked { get; set; }
        IEnumerable<WebBook> WebBooks { get; }

        void Search(string text);

        void FillWebBook(WebBook webBook);
    }
}
