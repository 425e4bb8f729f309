// Stand-in for the file-system layer of the Mobipocket/Kindle reader library (com.amazon.*): the interfaces the
// program implements (FileFactory, MFile) and the file helpers it calls, over System.IO.
using System;
using System.IO;
using System.Linq;

namespace com.amazon.system.io
{
    public interface IPathDescriptor
    {
    }

    public interface IFileConnection
    {
        void close();
        void create();
        bool delete();
        bool exists();
        long fileSize();
        long lastModified();
        string[] list();
        void mkdir();
        Stream openInputStream();
        Stream openOutputStream(long byteOffset, bool truncate);
        bool rename(string newname);
        bool setLastModifiedDateAsNow();
    }

    public interface IFileConnectionFactory
    {
        long avaliableSizeForPath(string path);
        char getFileSeparator();
        IPathDescriptor getPathDescriptor();
        IFileConnection openFile(string filename);
    }
}

namespace com.amazon.system.io.Internal
{
    // The program imports this namespace and uses nothing from it.
    internal static class Placeholder
    {
    }
}

namespace com.amazon.winphone.util
{
    public static class DateTimeUtilities
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long millisecondsSinceEpoch()
        {
            return ToMilliseconds(DateTime.UtcNow);
        }

        internal static long ToMilliseconds(DateTime utc)
        {
            return (long)(utc - Epoch).TotalMilliseconds;
        }

        internal static DateTime FromMilliseconds(long milliseconds)
        {
            return Epoch.AddMilliseconds(milliseconds);
        }
    }

    /// <summary>
    /// A file or folder path with java.io.File-style operations.
    /// </summary>
    public class FileHelper
    {
        private readonly string path;

        public FileHelper(string path)
        {
            this.path = path;
        }

        public static char separatorChar()
        {
            return Path.DirectorySeparatorChar;
        }

        public string fileName()
        {
            return this.path;
        }

        public bool exists()
        {
            return File.Exists(this.path) || Directory.Exists(this.path);
        }

        public long length()
        {
            return new FileInfo(this.path).Length;
        }

        public long lastModified()
        {
            return DateTimeUtilities.ToMilliseconds(File.GetLastWriteTimeUtc(this.path));
        }

        public bool setLastModified(long milliseconds)
        {
            File.SetLastWriteTimeUtc(this.path, DateTimeUtilities.FromMilliseconds(milliseconds));
            return true;
        }

        public string[] list()
        {
            return Directory.GetFileSystemEntries(this.path).Select(Path.GetFileName).ToArray();
        }

        public void createNewFile()
        {
            File.Create(this.path).Dispose();
        }

        public void mkdir()
        {
            Directory.CreateDirectory(this.path);
        }

        public bool delete()
        {
            if (!File.Exists(this.path))
            {
                return false;
            }
            File.Delete(this.path);
            return true;
        }

        public bool renameTo(string newpath)
        {
            try
            {
                File.Move(this.path, newpath);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public Stream openInputStream()
        {
            return File.OpenRead(this.path);
        }

        public Stream openOutputStream()
        {
            return new FileStream(this.path, FileMode.OpenOrCreate, FileAccess.Write);
        }
    }
}
