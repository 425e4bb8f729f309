// Stand-in for zlib.net's ZInputStream: inflates a zlib stream byte by byte, handing the work on to
// DeflateStream (the LRF reader calls Read and Close).
using System.IO;
using System.IO.Compression;

namespace zlib
{
    public class ZInputStream
    {
        private readonly DeflateStream inflater;

        public ZInputStream(Stream input)
        {
            // A zlib stream is a raw deflate stream behind a two-byte header.
            input.ReadByte();
            input.ReadByte();
            this.inflater = new DeflateStream(input, CompressionMode.Decompress);
        }

        /// <summary>
        /// The next inflated byte, or -1 at the end.
        /// </summary>
        public int Read()
        {
            return this.inflater.ReadByte();
        }

        public void Close()
        {
            this.inflater.Close();
        }
    }
}
