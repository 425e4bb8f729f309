/*
 * Counts the library's books that point to a given author, drive, genre, publisher, series or tag,
 * and checks library files for a table or a column. Each count fetches the book list from the MEF
 * container and scans it in memory with LINQ, so the container must be set before any call.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Domain;

namespace SoltaRia.GALRILOR.Applications.Controllers
{
    /// <summary>
    /// Counts over the library's books and checks on library files read with SQL.
    /// </summary>
    public static class DataBaseController
    {
        /// <summary>
        /// Resolved on every use, so each count sees the current SyncBooks and walks the whole list
        /// once.
        /// </summary>
        private static IEnumerable<Book> Books => ApplicationController.Container.GetExportedValue<IEntityService>().SyncBooks;

        public static int CountAuthorBooks(Guid authorId)
        {
            return Books.Count(b => b.Authors.Any(a => a.AuthorId == authorId));
        }

        public static int CountDriveBooks(Guid driveId)
        {
            // A loaded Drive wins over the stored DriveId, so a file whose Drive is null is
            // matched by its key alone. Publishers and series below work the same way.
            return Books.Count(b => b.BookFiles.Any(f => (f.Drive?.DriveId ?? f.DriveId) == driveId));
        }

        public static int CountGenreBooks(Genre genre)
        {
            return Books.Count(b => b.Genres.Any(g => g.GenreId == genre.GenreId));
        }

        public static int CountPublisherBooks(Guid publisherId)
        {
            return Books.Count(b => (b.Publisher?.PublisherId ?? b.PublisherId) == publisherId);
        }

        public static int CountSeriesBooks(Guid seriesId)
        {
            return Books.Count(b => (b.Series?.SeriesId ?? b.SeriesId) == seriesId);
        }

        public static int CountTagBooks(Guid tagId)
        {
            return Books.Count(b => b.Tags.Any(t => t.TagId == tagId));
        }

        /// <summary>
        /// Whether the library file holds the table (the file is read through SQLite).
        /// </summary>
        public static bool TableExists(SqlCeConnection connection, string table)
        {
            // The table name goes in as a parameter rather than into the SQL text. Any returned
            // row means the table exists.
            using (var command = new SqlCeCommand("SELECT name FROM sqlite_master WHERE type = 'table' AND name = @table", connection))
            {
                command.Parameters.AddWithValue("@table", table);
                using (var reader = command.ExecuteReader())
                {
                    return reader.Read();
                }
            }
        }

        public static bool HasColumn(this SqlCeDataReader reader, string column)
        {
            // Field names are compared ignoring case, so "title" finds a column named "Title". A
            // reader with no fields gives false.
            return Enumerable.Range(0, reader.FieldCount).Any(i => string.Equals(reader.GetName(i), column, StringComparison.OrdinalIgnoreCase));
        }
    }
}
