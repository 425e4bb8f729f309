/*
 * Describes the columns that a CSV import or export can use. Each CsvColumn pairs the header text
 * with the name of the book field it binds to, and BooksParameters.CsvTemplate lists the full set.
 * ToString returns only the header, so a list control bound to these columns shows their headers.
 */
using System.Collections.Generic;

namespace SoltaRia.GALRILOR.Applications.Helpers
{
    /// <summary>
    /// A column of a CSV import or export: its header and the book field it binds to.
    /// </summary>
    public class CsvColumn
    {
        public CsvColumn(string header, string bindingPath)
        {
            Header = header;
            BindingPath = bindingPath;
        }

        public string Header { get; set; }

        /// <summary>
        /// Field names are kept exactly as written in the template, in mixed casing such as
        /// "title", "author_sort" and "ISBN13".
        /// </summary>
        public string BindingPath { get; set; }

        public override string ToString()
        {
            // Returns the header alone, so two columns with the same header cannot be told apart
            // where they are displayed.
            return Header;
        }
    }

    public static class BooksParameters
    {
        /// <summary>
        /// Every book field a CSV file can hold, in the order offered to the user.
        /// </summary>
        public static IEnumerable<CsvColumn> CsvTemplate
        {
            get
            {
                // A new array of 32 columns is built on each read. Because Header and BindingPath
                // can be set, changes a caller makes to one result do not carry into the next
                // read.
                return new[]
                {
                    new CsvColumn("Title", "title"), new CsvColumn("Authors", "author_sort"),
                    new CsvColumn("ISBN-13", "ISBN13"), new CsvColumn("ISBN-10", "ISBN10"),
                    new CsvColumn("ASIN", "ASIN"), new CsvColumn("Google ID", "GoogleId"), new CsvColumn("LCCN", "LCCN"),
                    new CsvColumn("Dewey", "Dewey"), new CsvColumn("LC call number", "LcCall"),
                    new CsvColumn("Publisher", "Publisher"), new CsvColumn("Published", "pubdate"),
                    new CsvColumn("Series", "Series"), new CsvColumn("Series number", "series_index"),
                    new CsvColumn("Genres", "Genres"), new CsvColumn("Tags", "Tags"), new CsvColumn("Format", "Format"),
                    new CsvColumn("Pages", "Pages"), new CsvColumn("Weight", "Weight"), new CsvColumn("Language", "Language"),
                    new CsvColumn("Price", "Price"), new CsvColumn("Link", "Link"), new CsvColumn("Description", "Description"),
                    new CsvColumn("Contents", "Toc"), new CsvColumn("Files", "path"), new CsvColumn("Front cover", "FrontCover"),
                    new CsvColumn("Back cover", "BackCover"), new CsvColumn("Date added", "DateAdd"),
                    new CsvColumn("Custom 1", "Custom1"), new CsvColumn("Custom 2", "Custom2"), new CsvColumn("Custom 3", "Custom3"),
                    new CsvColumn("Custom 4", "Custom4"), new CsvColumn("Custom 5", "Custom5")
                };
            }
        }
    }
}
