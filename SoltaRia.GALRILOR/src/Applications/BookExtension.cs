/*
 * Decodes a book's author-role map from JSON, uses it to pick the name shown as the book's author,
 * and resolves cover file paths to drive records, looked up or created through the entity service,
 * before storing them on the book.
 */
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Domain;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace SoltaRia.GALRILOR.Applications
{
    public static class BookExtension
    {
        /// <summary>
        /// Returns an empty map when no roles are stored, so callers can look up keys without a
        /// null check.
        /// </summary>
        public static Dictionary<System.Guid, string> GetBookAuthorsRole(
            this SoltaRia.GALRILOR.Domain.Book book)
        {
            if (book.AuthorsRoles == null)
                return new Dictionary<System.Guid, string>();
            return JsonConvert.DeserializeObject<Dictionary<System.Guid, string>>(book.AuthorsRoles);
        }

        /// <summary>
        /// Returns the first author in book.Authors whose mapped role parses to RolesEnum.Author,
        /// skipping authors with no entry or an unparsable role; e.g. A as Editor and B as Author
        /// yields B's name.
        /// </summary>
        public static string GetBookAuthor(
            this SoltaRia.GALRILOR.Domain.Book book)
        {
            var authorsRoles = GetBookAuthorsRole(book);

            foreach (var author in book.Authors)
            {

                var key = authorsRoles.ContainsKey(author.AuthorId);

                if (!key) continue;

                var role = authorsRoles[author.AuthorId];
                RolesEnum result;

                var parse = System.Enum.TryParse(role, out result);

                if (parse == false) continue;

                if (result == RolesEnum.Author)
                {
                    return author.FullName;
                }


            }

            // With no author tagged as Author, the first author's name is used, or null if the
            // book has no authors.
            return FirstAuthorToString(book);


        }

        public static string FirstAuthorToString(this Book book)
        {
            var element = book.Authors.FirstOrDefault();
            return element?.FullName;
        }

        /// <summary>
        /// For C:\books\a.jpg the root C:\ is looked up or created; a relative path has no root, so
        /// null is returned.
        /// </summary>
        public static Drive GetDriveByFilePath(string path)
        {
            var root = System.IO.Path.GetPathRoot(path);
            if (string.IsNullOrEmpty(root)) return null;
            var drive = ApplicationController.Container
                .GetExportedValue<SoltaRia.GALRILOR.Applications.Services.IEntityService>()
                .DrivesRepository.GetByLetterOrCreate(root);
            return drive;
        }

        /// <summary>
        /// Leaves the book unchanged and returns false when the path has no drive root.
        /// </summary>
        public static bool SetFrontCoverLocation(this Book book, string filepath)
        {
            var drive = GetDriveByFilePath(filepath);
            if (drive == null) return false;
            book.SetFrontCoverLocation(drive, filepath);
            return true;
        }

        public static bool SetBackCoverLocation(this Book book, string filepath)
        {
            var drive = GetDriveByFilePath(filepath);
            if (drive == null) return false;
            book.SetBackCoverLocation(drive, filepath);
            return true;
        }





    }
}
