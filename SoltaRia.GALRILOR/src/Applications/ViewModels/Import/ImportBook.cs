/*
 * Holds one book row read from a library's SQLite database, plus values worked out during import.
 * The lowercase properties are filled by a query whose column names match them. The identifier
 * properties and the duplicate flag are set while rows are read, and IsImported is set once a row
 * becomes a book entity.
 */
using SoltaRia.Common;
using System;
using System.Collections.Generic;

namespace SoltaRia.GALRILOR.Applications.ViewModels.Import
{
    public class ImportBook
    {
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once IdentifierTypo
        public int id { get; set; }
        /// <summary>
        /// Filled from the books table by matching the column name, so renaming this or any other
        /// lowercase property stops it being filled.
        /// </summary>
        public string title { get; set; }
        public string sort { get; set; }
        public string timestamp { get; set; }
        public string pubdate { get; set; }
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once IdentifierTypo
        public double series_index { get; set; }
        public string author_sort { get; set; }
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once IdentifierTypo
        public string isbn { get; set; }
        public string lccn { get; set; }
        public string path { get; set; }
        public int flags { get; set; }
        public string uuid { get; set; }
        public bool has_cover { get; set; }
        public string last_modified { get; set; }

        // ReSharper disable once InconsistentNaming
        public string ISBN13 { get; set; }

        // ReSharper disable once InconsistentNaming
        public string ISBN10 { get; set; }

        // ReSharper disable once InconsistentNaming
        public string ASIN { get; set; }

        public string GoogleId { get; set; }

        /// <summary>
        /// True when the repository already holds a book with the same ISBN13; stays false when
        /// ISBN13 is empty.
        /// </summary>
        public bool IsISBN13Exists { get; set; }

        /// <summary>
        /// Set only after every step of a row's conversion has succeeded.
        /// </summary>
        public bool IsImported { get; set; }
        public string SmallImage { get; set; }

        public string Format { get; set; }

        public string Publisher { get; set; }

        public string FrontCover { get; set; }

        public string BackCover { get; set; }

        public string Custom1 { get; set; }

        public string Custom2 { get; set; }

        public string Custom3 { get; set; }
        public string Custom4 { get; set; }
        public string Custom5 { get; set; }
        public string Series { get; set; }
        public string Genres { get; set; }
        public string Tags { get; set; }
        public List<BaseAuthor> BaseAuthors { get; set; } = new List<BaseAuthor>();
        public string Pages { get; set; }
        public string LCCN { get; set; }
        public string Language { get; set; }
        public string Weight { get; set; }

        public string Link { get; set; }

        public string Price { get; set; }

        public string Toc { get; set; }

        public string Description { get; set; }

        public Guid GalrilorBookId { get; set; }

        public string Dewey { get; set; }
        public string LcCall { get; set; }
    }
}
