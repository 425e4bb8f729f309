using System.Waf.Foundation;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Domain;

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    /// <summary>
    /// One book a site plugin found, as the web search and the bulk update list it.
    /// </summary>
    public class WebBookViewModel : Model
    {
        private WebBook webBook;

        public WebBookViewModel(WebBook webBook)
        {
            this.webBook = webBook;
        }

        /// <summary>
        /// Replaced by the edited copy when editing ends, so the list shows the edited values.
        /// </summary>
        public WebBook WebBook
        {
            get { return webBook; }
            set
            {
                webBook = value;
                RaisePropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// The library book the result would be applied to; null when results are added as new books.
        /// </summary>
        public Book BookTransfer { get; set; }

        /// <summary>
        /// The site that found the book; it fills in the full record and groups the results.
        /// </summary>
        public ISitePlugin Plugin { get; set; }

        /// <summary>
        /// Set once the site has filled in the full record.
        /// </summary>
        public bool IsFilled { get; set; }

        public string Title => WebBook.Title;
    }
}
