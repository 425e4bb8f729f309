using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using SoltaRia.GALRILOR.Applications.Repository;
using SoltaRia.GALRILOR.Domain;

namespace SoltaRia.GALRILOR.Applications.Controllers
{
    /// <summary>
    /// Places files and covers of a book on the library's drives: the drive of the path root is
    /// found or added through the drives repository, and the path is kept relative to it.
    /// </summary>
    [Export]
    public class LogicalDriveController
    {
        /// <summary>
        /// Puts the book's file at the path (a book without one gets it); false when the path has
        /// no root.
        /// </summary>
        public bool SetBookLocation(Book book, string path)
        {
            if (string.IsNullOrEmpty(path) || BookExtension.GetDriveByFilePath(path) == null)
            {
                return false;
            }
            BookFile bookFile = book.BookFiles.FirstOrDefault();
            if (bookFile == null)
            {
                new BookManager(book).AddBookFile(BookManager.CreateBookFile(path));
            }
            else
            {
                BookManager.ChangePathBookFile(path, bookFile, File.Exists(path) ? new FileInfo(path).Length : bookFile.Size ?? 0);
            }
            return true;
        }

        public void SetFrontCoverLocation(Book book, string path)
        {
            book.SetFrontCoverLocation(path);
        }

        public void SetBackCoverLocation(Book book, string path)
        {
            book.SetBackCoverLocation(path);
        }
    }
}
