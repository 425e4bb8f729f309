/*
 * Adapts a FileHelper to IFileConnection so the MOBI code can work on local files: each operation
 * checks the closed flag and then forwards to the helper. close marks the object closed and drops
 * the helper, after which every other call throws IOException. Size and modification time fall
 * back to -1 and 0 when the file does not exist.
 */
namespace SoltaRia.GALRILOR.Applications.Scan.FileTypes.MOBI
{
    using com.amazon.system.io;
    using com.amazon.winphone.util;
    using System.IO;
    using System.Runtime.CompilerServices;

    public sealed class MFile : IFileConnection
    {
        /// <summary>
        /// Set in the constructor and cleared by close; every other member reaches the file through
        /// it.
        /// </summary>
        private FileHelper file;
        /// <summary>
        /// Once true it stays true, since no member resets it.
        /// </summary>
        private bool _isClosed;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MFile(string filename)
        {
            this.file = new FileHelper(filename);
            this._isClosed = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void close()
        {
            // The flag is set before the helper is dropped, so later calls fail in
            // throwExceptionIfClosed instead of on a null helper.
            this._isClosed = true;
            this.file = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void create()
        {
            this.throwExceptionIfClosed();
            this.file.createNewFile();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool delete()
        {
            this.throwExceptionIfClosed();
            return this.file.delete();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool exists()
        {
            this.throwExceptionIfClosed();
            return this.file.exists();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public long fileSize()
        {
            this.throwExceptionIfClosed();
            // -1 marks a missing file, because a real file can have length 0.
            long fsize = -1L;
            if (this.file.exists())
            {
                fsize = this.file.length();
            }
            return fsize;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public long lastModified()
        {
            this.throwExceptionIfClosed();
            // 0 is returned when the file is missing.
            long lastModified = 0L;
            if (this.file.exists())
            {
                lastModified = this.file.lastModified();
            }
            return lastModified;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string[] list()
        {
            this.throwExceptionIfClosed();
            return this.file.list();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void mkdir()
        {
            this.throwExceptionIfClosed();
            this.file.mkdir();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream openInputStream()
        {
            this.throwExceptionIfClosed();
            return this.file.openInputStream();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream openOutputStream(long byteOffset, bool truncate)
        {
            this.throwExceptionIfClosed();
            Stream os = this.file.openOutputStream();
            if (truncate)
            {
                // With truncate the stream's length becomes byteOffset, so 100 on a 1000-byte file
                // leaves 100 bytes; without truncate, byteOffset is not used.
                os.SetLength(byteOffset);
            }
            return os;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool rename(string newname)
        {
            this.throwExceptionIfClosed();
            // Keeps the file in its directory and uses only the file-name part of newname:
            // renaming /books/a.mobi with sub/b.mobi targets /books/b.mobi.
            string newpath = Path.Combine(Path.GetDirectoryName(this.file.fileName()), Path.GetFileName(newname));
            return this.file.renameTo(newpath);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool setLastModifiedDateAsNow()
        {
            this.throwExceptionIfClosed();
            // The new time is the current moment in milliseconds since the epoch, taken from
            // DateTimeUtilities.
            return this.file.setLastModified(DateTimeUtilities.millisecondsSinceEpoch());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void throwExceptionIfClosed()
        {
            // Every public member except close calls this first, so any call after close throws
            // IOException.
            if (this._isClosed)
            {
                throw new IOException("File is open");
            }
        }
    }
}
