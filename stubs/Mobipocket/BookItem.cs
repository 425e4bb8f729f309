// Stand-in for the Mobipocket/Kindle reader library (com.mobipocket.*): opens a book through the program's
// file factory and reads the PDB record list, the MOBI header of record 0 and its EXTH records
// (title, authors, publisher, description, ISBN, publishing date, cover and thumbnail images).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using com.amazon.system.io;

namespace com.mobipocket.common.filesystem
{
    public class FileConnectionPDBFactory
    {
        private readonly IFileConnectionFactory factory;

        public FileConnectionPDBFactory(IFileConnectionFactory factory)
        {
            this.factory = factory;
        }

        internal byte[][] ReadRecords(string path)
        {
            var connection = this.factory.openFile(path);
            try
            {
                using (var stream = connection.openInputStream())
                {
                    var data = new BinaryReader(stream).ReadBytes((int)stream.Length);
                    // PDB header: the record count at byte 76, then an 8-byte entry (offset first) per record.
                    int count = (data[76] << 8) | data[77];
                    var records = new byte[count][];
                    for (int i = 0; i < count; i++)
                    {
                        int start = BigEndian(data, 78 + 8 * i);
                        int end = i + 1 < count ? BigEndian(data, 78 + 8 * (i + 1)) : data.Length;
                        records[i] = new byte[end - start];
                        Array.Copy(data, start, records[i], 0, end - start);
                    }
                    return records;
                }
            }
            finally
            {
                connection.close();
            }
        }

        internal static int BigEndian(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }
    }
}

namespace com.mobipocket.common.library.reader
{
    using com.mobipocket.common.filesystem;

    public class BookMetaData
    {
        public string[] authors;
    }

    public class BookItem
    {
        private const int Author = 100, PublisherType = 101, DescriptionType = 103, IsbnType = 104,
            PublishingDateType = 106, CoverOffset = 201, ThumbOffset = 202, UpdatedTitle = 503;

        private readonly Dictionary<int, List<byte[]>> exth = new Dictionary<int, List<byte[]>>();
        private readonly BookMetaData metaData = new BookMetaData { authors = new string[0] };
        private readonly Encoding encoding = Encoding.UTF8;
        private readonly byte[][] records;
        private readonly int firstImage;
        private readonly int locale;
        private readonly string fullName = string.Empty;

        public BookItem(string path, FileConnectionPDBFactory factory)
        {
            this.records = factory.ReadRecords(path);
            var header = this.records[0];
            // Record 0: a 16-byte PalmDOC header, then the MOBI header.
            if (header.Length < 132 || Encoding.ASCII.GetString(header, 16, 4) != "MOBI")
            {
                return;
            }
            if (FileConnectionPDBFactory.BigEndian(header, 28) != 65001)
            {
                this.encoding = Encoding.GetEncoding(1252);
            }
            this.fullName = this.encoding.GetString(header, FileConnectionPDBFactory.BigEndian(header, 84),
                FileConnectionPDBFactory.BigEndian(header, 88));
            this.locale = FileConnectionPDBFactory.BigEndian(header, 92);
            this.firstImage = FileConnectionPDBFactory.BigEndian(header, 108);
            if ((FileConnectionPDBFactory.BigEndian(header, 128) & 0x40) != 0)
            {
                ReadExth(header, 16 + FileConnectionPDBFactory.BigEndian(header, 20));
            }
            var authors = new List<string>();
            foreach (var author in Values(Author))
            {
                authors.Add(this.encoding.GetString(author));
            }
            this.metaData.authors = authors.ToArray();
        }

        public string Title
        {
            get { return Text(UpdatedTitle) ?? this.fullName; }
        }

        public string Publisher
        {
            get { return Text(PublisherType); }
        }

        public string Description
        {
            get { return Text(DescriptionType); }
        }

        public string ISBN
        {
            get { return Text(IsbnType); }
        }

        public string PublishingDate
        {
            get { return Text(PublishingDateType); }
        }

        /// <summary>
        /// The culture name of the header's locale code (e.g. 1033 gives "en-US"); null when unknown.
        /// </summary>
        public string Locale
        {
            get
            {
                try
                {
                    var name = CultureInfo.GetCultureInfo(this.locale).Name;
                    return name.Length > 0 ? name : null;
                }
                catch (ArgumentException)
                {
                    return null;
                }
            }
        }

        public sbyte[] Cover
        {
            get { return Image(CoverOffset); }
        }

        public sbyte[] Thumb
        {
            get { return Image(ThumbOffset); }
        }

        public BookMetaData getMetaData()
        {
            return this.metaData;
        }

        private void ReadExth(byte[] header, int start)
        {
            if (Encoding.ASCII.GetString(header, start, 4) != "EXTH")
            {
                return;
            }
            int count = FileConnectionPDBFactory.BigEndian(header, start + 8);
            int position = start + 12;
            for (int i = 0; i < count; i++)
            {
                int type = FileConnectionPDBFactory.BigEndian(header, position);
                int length = FileConnectionPDBFactory.BigEndian(header, position + 4);
                var value = new byte[length - 8];
                Array.Copy(header, position + 8, value, 0, value.Length);
                Values(type).Add(value);
                position += length;
            }
        }

        private List<byte[]> Values(int type)
        {
            List<byte[]> values;
            if (!this.exth.TryGetValue(type, out values))
            {
                values = new List<byte[]>();
                this.exth[type] = values;
            }
            return values;
        }

        private string Text(int type)
        {
            var values = Values(type);
            return values.Count == 0 ? null : this.encoding.GetString(values[0]);
        }

        /// <summary>
        /// The image record the EXTH offset points at, counted from the first image record.
        /// </summary>
        private sbyte[] Image(int type)
        {
            var values = Values(type);
            if (values.Count == 0)
            {
                return null;
            }
            var record = this.records[this.firstImage + FileConnectionPDBFactory.BigEndian(values[0], 0)];
            var image = new sbyte[record.Length];
            Buffer.BlockCopy(record, 0, image, 0, record.Length);
            return image;
        }
    }
}
