// Stand-in for ZipStorer (a single-class zip reader in namespace System.IO.Compression): the members the
// EPUB reader calls, handing the work on to System.IO.Compression.ZipArchive.
using System.Collections.Generic;
using System.Linq;

namespace System.IO.Compression
{
    public class ZipStorer : IDisposable
    {
        private readonly ZipArchive archive;

        private ZipStorer(ZipArchive archive)
        {
            this.archive = archive;
        }

        /// <summary>
        /// Holds only the name and uncompressed size. ZipStorer's entry also carries the
        /// compression method, compressed size, offsets, CRC, modification time and comment.
        /// </summary>
        public struct ZipFileEntry
        {
            public string FilenameInZip;
            public long FileSize;
        }

        public static ZipStorer Open(string filename, FileAccess access)
        {
            var mode = access == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update;
            var stream = new FileStream(filename, FileMode.Open, access);
            try
            {
                return new ZipStorer(new ZipArchive(stream, mode));
            }
            catch
            {
                stream.Dispose();
                throw;
            }
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            return this.archive.Entries
                .Select(e => new ZipFileEntry { FilenameInZip = e.FullName, FileSize = e.Length })
                .ToList();
        }

        public bool ExtractFile(ZipFileEntry entry, Stream stream)
        {
            var found = this.archive.GetEntry(entry.FilenameInZip);
            if (found == null)
            {
                return false;
            }
            using (var input = found.Open())
            {
                input.CopyTo(stream);
            }
            return true;
        }

        public void Dispose()
        {
            this.archive.Dispose();
        }
    }
}
