using System.ComponentModel.Composition;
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
        /// Adds the file at the path to the book; false when the path has no root.
        /// </summary>
        public bool SetBookLocation(Book book, string path)
        {
            BookFile bookFile = BookManager.CreateBookFile(path);
            if (bookFile == null)
            {
                return false;
            }
            new BookManager(book).AddBookFile(bookFile);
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
