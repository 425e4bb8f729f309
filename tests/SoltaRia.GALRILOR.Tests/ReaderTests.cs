/*
 * Runs each format reader on small books built in a temporary folder created for each test: EPUB
 * zips, FB2 XML, an LRF header with a zlib-packed info block, a PDB/MOBI image, tagged MP3 frames,
 * PDF files and plain text, plus CHM and DjVu samples read from the Data folder. Each test makes a
 * book object on the file path and calls the reader's service or extraction methods. It then
 * checks title, authors, genres, the ISBN-13 list and images. Helpers write files, pack zlib data
 * and lay out big-endian PDB fields. Settings puts a user settings service in the static container
 * before the PDF and DjVu readers run.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using PdfSharp.Pdf;
using SoltaRia.GALRILOR.Applications;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.FileTypes;
using SoltaRia.GALRILOR.Applications.Scan.FileTypes.Audio;
using SoltaRia.GALRILOR.Applications.Scan.FileTypes.DJVU;
using SoltaRia.GALRILOR.Applications.Services;
using Xunit;

namespace SoltaRia.GALRILOR.Tests
{
    /// <summary>
    /// Each reader on a small file made here. Thumbnails decoded through WPF are not checked: WPF
    /// does not run under Mono.
    /// </summary>
    public class ReaderTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own random folder
        /// under the temp path and never sees another test's files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ReaderTests()
        {
            Directory.CreateDirectory(this.folder);
        }

        /// <summary>
        /// Deletes recursively, so whatever a test wrote goes with the folder; the tests reading
        /// sample files leave it empty.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        private string Write(string name, byte[] content)
        {
            var path = Path.Combine(this.folder, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// Encoding.UTF8.GetBytes writes no byte order mark, so the file starts directly with the
        /// markup or text.
        /// </summary>
        private string Write(string name, string content)
        {
            return Write(name, Encoding.UTF8.GetBytes(content));
        }

        [Fact]
        public void EpubGivesTitleBothCreatorsIsbnAndToc()
        {
            var path = Path.Combine(this.folder, "book.epub");
            // No META-INF/container.xml is written, so the reader has to locate content.opf inside
            // OEBPS by itself.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                AddEntry(zip, "OEBPS/content.opf",
                    "<package xmlns=\"http://www.idpf.org/2007/opf\" version=\"2.0\"><metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\">" +
                    "<dc:title>The Talisman</dc:title><dc:creator>Stephen King</dc:creator><dc:creator>Peter Straub</dc:creator>" +
                    "<dc:identifier>urn:isbn:9780306406157</dc:identifier><dc:publisher>Viking</dc:publisher></metadata></package>");
                AddEntry(zip, "OEBPS/toc.ncx",
                    "<ncx xmlns=\"http://www.daisy.org/z3986/2005/ncx/\"><navMap><navPoint><navLabel><text>Part One</text></navLabel>" +
                    "<navPoint><navLabel><text>Chapter 1</text></navLabel></navPoint></navPoint></navMap></ncx>");
            }
            var book = new EPUBBook(null, path, 0);

            EPUBService.ExtractMetaData(true, false, false, true, book, 100);

            Assert.Equal("The Talisman", book.Title);
            // Both dc:creator entries are expected as separate authors in document order.
            Assert.Equal(new[] { "Stephen King", "Peter Straub" }, book.Authors.Select(a => a.Name));
            // The urn:isbn: prefix is expected to be dropped from the identifier.
            Assert.Equal(new[] { "9780306406157" }, book.ListISBN13);
            Assert.Equal("Viking", book.Publisher);
            // The nested navPoints flatten in document order, the child after its parent, each
            // label followed by a newline.
            Assert.Equal("Part One" + Environment.NewLine + "Chapter 1" + Environment.NewLine, book.TOC);
        }

        [Fact]
        public void EpubReadsTheOlderDcMetadataBlock()
        {
            var path = Path.Combine(this.folder, "old.epub");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // Here content.opf sits at the archive root, and the dc elements are nested in a
                // dc-metadata element inside metadata. The identifier carries no urn:isbn: prefix.
                AddEntry(zip, "content.opf",
                    "<package xmlns=\"http://www.idpf.org/2007/opf\" version=\"2.0\"><metadata>" +
                    "<dc-metadata xmlns:opf=\"http://www.idpf.org/2007/opf\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\">" +
                    "<dc:title>Dune</dc:title><dc:creator>Frank Herbert</dc:creator><dc:identifier>9780441013593</dc:identifier>" +
                    "</dc-metadata></metadata></package>");
            }
            var book = new EPUBBook(null, path, 0);

            EPUBService.ExtractMetaData(false, false, false, true, book, 100);

            Assert.Equal("Dune", book.Title);
            Assert.Equal("Frank Herbert", book.Authors.Single().Name);
            Assert.Equal(new[] { "9780441013593" }, book.ListISBN13);
        }

        /// <summary>
        /// Disposing the writer closes the entry stream; a Create-mode ZipArchive allows only one
        /// open entry, so this must happen before the next CreateEntry.
        /// </summary>
        private static void AddEntry(ZipArchive zip, string name, string content)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
            {
                writer.Write(content);
            }
        }

        [Fact]
        public void Fb2GivesSeriesGenreAndThePublishInfoIsbn()
        {
            // The genre code sf_fantasy and language code en are expected back as Fantasy and
            // English, and publisher, year and ISBN come from publish-info.
            var path = Write("book.fb2",
                "<FictionBook xmlns=\"http://www.gribuser.ru/xml/fictionbook/2.0\"><description><title-info>" +
                "<genre>sf_fantasy</genre><author><first-name>Frank</first-name><last-name>Herbert</last-name></author>" +
                "<book-title>Dune</book-title><lang>en</lang><sequence name=\"Dune Chronicles\" number=\"1\"/></title-info>" +
                "<publish-info><publisher>Chilton</publisher><year>1965</year><isbn>9780441013593</isbn></publish-info>" +
                "</description></FictionBook>");
            var book = new FB2Book(null, path, 0);

            FB2Service.ExtractMetaData(true, false, false, true, book, 100);

            Assert.Equal("Dune", book.Title);
            Assert.Equal("Frank Herbert", book.Authors.Single().Name);
            Assert.Equal("Dune Chronicles", book.Series);
            Assert.Equal(new[] { "Fantasy" }, book.Genres);
            Assert.Equal("English", book.Language);
            Assert.Equal("Chilton", book.Publisher);
            Assert.Equal("1965", book.PublicationDate);
            Assert.Equal(new[] { "9780441013593" }, book.ListISBN13);
        }

        [Fact]
        public void Fb2TakesTheCoverpageImageTheHyphenatedIsbnAndOnlyTheTitleInfoAuthorsAndGenres()
        {
            // Encodes a blank bitmap of the given size as base64 PNG, so the chosen cover can be
            // identified by its dimensions alone.
            string Png(int width, int height)
            {
                using (var bitmap = new Bitmap(width, height))
                using (var memory = new MemoryStream())
                {
                    bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                    return Convert.ToBase64String(memory.ToArray());
                }
            }
            // The 1×1 map image comes first, and the coverpage links #cover.png, whose binary
            // lists content-type before id. A 2×3 result therefore shows the reader followed the
            // link rather than taking the first binary. The genre repeated in src-title-info and
            // the author in document-info must both be ignored.
            var path = Write("cover.fb2",
                "<FictionBook xmlns=\"http://www.gribuser.ru/xml/fictionbook/2.0\" xmlns:l=\"http://www.w3.org/1999/xlink\">" +
                "<description><title-info><genre>sf_fantasy</genre><author><first-name>Frank</first-name><last-name>Herbert</last-name></author>" +
                "<book-title>Dune</book-title><coverpage><image l:href=\"#cover.png\"/></coverpage></title-info>" +
                "<src-title-info><genre>sf_fantasy</genre></src-title-info>" +
                "<document-info><author><first-name>Jane</first-name><last-name>Scanner</last-name></author></document-info>" +
                "<publish-info><isbn>978-0-441-01359-3</isbn></publish-info></description>" +
                "<binary id=\"map.png\" content-type=\"image/png\">" + Png(1, 1) + "</binary>" +
                "<binary content-type=\"image/png\" id=\"cover.png\">" + Png(2, 3) + "</binary></FictionBook>");
            var book = new FB2Book(null, path, 0);

            FB2Service.ExtractMetaData(true, false, true, true, book, 100);

            Assert.Equal("Frank Herbert", book.Authors.Single().Name);
            Assert.Equal(new[] { "Fantasy" }, book.Genres);
            // The hyphenated 978-0-441-01359-3 is expected with its hyphens stripped.
            Assert.Equal(new[] { "9780441013593" }, book.ListISBN13);
            using (var cover = new Bitmap(book.LargeImage))
            {
                Assert.Equal(new Size(2, 3), cover.Size);
            }
        }

        [Fact]
        public void LrfGivesTheInfoBlockFieldsWithFreeTextAsDescription()
        {
            // The ISBN-10 0-306-40615-2 is expected as 9780306406157, which is 978 plus its first
            // nine digits and a new check digit. The twelve digits weighted 1,3,1,3… sum to 93,
            // and 10 − 3 = 7.
            var info = Encoding.UTF8.GetBytes(
                "<Info><BookInfo><Title>Dune</Title><Author>Frank Herbert</Author><Publisher>Chilton</Publisher>" +
                "<Subject>Science fiction</Subject><FreeText>A desert planet.</FreeText></BookInfo>" +
                "<DocInfo><Language>en</Language><META Name=\"ISBN\" content=\"ISBN 0-306-40615-2\"/></DocInfo></Info>");
            var packed = Zlib(info);
            // The packed block follows the 88-byte header directly, as the Concat below lays it
            // out; BitConverter writes the header fields in the host's byte order.
            var header = new byte[88];
            Encoding.Unicode.GetBytes("LRF\0").CopyTo(header, 0);
            BitConverter.GetBytes((ushort)999).CopyTo(header, 8);
            BitConverter.GetBytes((ushort)(packed.Length + 4)).CopyTo(header, 0x4C);
            BitConverter.GetBytes((uint)info.Length).CopyTo(header, 0x54);
            var book = new LRFBook(null, Write("book.lrf", header.Concat(packed).ToArray()), 0);

            LRFService.ExtractMetaData(true, false, false, true, book, 100);

            Assert.Equal("Dune", book.Title);
            Assert.Equal("Frank Herbert", book.Authors.Single().Name);
            Assert.Equal(new[] { "Science fiction" }, book.Genres);
            Assert.Equal("A desert planet.", book.Description);
            Assert.Equal(new[] { "9780306406157" }, book.ListISBN13);
        }

        /// <summary>
        /// Wraps raw deflate output in the zlib format: the two-byte header 78 9C, the deflate
        /// data, then the Adler-32 checksum of the uncompressed bytes, big-endian. For the single
        /// byte 0x61 (97), a = 98 and b = 98, giving 0x00620062.
        /// </summary>
        private static byte[] Zlib(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                output.WriteByte(0x78);
                output.WriteByte(0x9C);
                // leaveOpen is true so the output stream survives when disposing the DeflateStream
                // flushes the final block, and the checksum can still be appended.
                using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
                {
                    deflate.Write(data, 0, data.Length);
                }
                uint a = 1, b = 0;
                foreach (var x in data)
                {
                    a = (a + x) % 65521;
                    b = (b + a) % 65521;
                }
                // The cast keeps the bit pattern, so a checksum above int.MaxValue still comes out
                // as the right four bytes.
                output.Write(BigEndian((int)((b << 16) | a)), 0, 4);
                return output.ToArray();
            }
        }

        [Fact]
        public void Mp3GivesTheTagsAsAnAudibleBook()
        {
            // Frames of an MPEG-1 layer III stream (128 kbit/s, 44.1 kHz): 417 bytes each.
            var frame = new byte[417];
            // Only the first four bytes of each frame form the header; the rest stays zero. At
            // 128000 bit/s and 44100 Hz a frame is 144 × 128000 / 44100 ≈ 417.96 bytes, which is
            // 417 with the padding bit clear.
            new byte[] { 0xFF, 0xFB, 0x90, 0x00 }.CopyTo(frame, 0);
            // Ten copies of the frame form the audio stream, which TagLib then opens and tags in
            // the same file.
            var path = Write("book.mp3", Enumerable.Repeat(frame, 10).SelectMany(f => f).ToArray());
            using (var tagged = TagLib.File.Create(path))
            {
                tagged.Tag.Title = "Dune";
                tagged.Tag.Performers = new[] { "Simon Vance" };
                tagged.Tag.Year = 1998;
                tagged.Tag.Genres = new[] { "Audiobook" };
                tagged.Save();
            }
            var book = new Mp3Book(null, path, 0);

            Mp3Service.ExtractMetaData(false, false, false, true, book, 100);
            // The cover step reads the tags again: the authors and genres are not listed twice.
            Mp3Service.ExtractMetaData(false, false, true, false, book, 100);

            Assert.Equal("Dune", book.Title);
            Assert.Equal("Simon Vance", book.Authors.Single().Name);
            // The year comes back as January 1 of 1998 formatted with the current culture, so the
            // expected string is built the same way instead of written out.
            Assert.Equal(new DateTime(1998, 1, 1).ToString(), book.PublicationDate);
            Assert.Equal(new[] { "Audiobook" }, book.Genres);
            // No tag written here holds a binding, yet Audible is expected for the MP3 book.
            Assert.Equal("Audible", book.Binding);
        }

        [Fact]
        public void TxtIsbnIsFoundAndSelected()
        {
            // The ISBN-10 sits on its own CRLF line among other text and is expected in its
            // ISBN-13 form.
            var book = new TXTBook(null, Write("book.txt", "Copyright 1992\r\nISBN 0-306-40615-2\r\nChapter 1"), 0);

            book.ExtractISBNFileContentMethod();

            Assert.Equal(new[] { "9780306406157" }, book.ListISBN13);
            // With a single ISBN found, that one is also expected as the selected ISBN.
            Assert.Equal("9780306406157", book.SelectedISBN13);
        }

        [Fact]
        public void MobiGivesTheExthTitleAuthorsIsbnAndThumb()
        {
            // Just the JPEG start and end markers, enough to compare the Thumb bytes exactly.
            var thumb = new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 };
            var book = new MOBIBook(null, Write("book.mobi", Mobi(thumb)), 0);

            MOBIService.ExtractMetaData(false, true, false, true, book);

            Assert.Equal("Dune", book.Title);
            Assert.Equal(new[] { "Frank Herbert", "Brian Herbert" }, book.Authors.Select(a => a.Name));
            Assert.Equal("Chilton", book.Publisher);
            Assert.Equal(new[] { "9780306406157" }, book.ListISBN13);
            Assert.Equal(thumb, book.Thumb);

            // A fresh book on the same file gets only the ISBN scan: the ISBN is found while Title
            // stays null, so that scan fills in no other metadata.
            var isbnOnly = new MOBIBook(null, book.FullPath, 0);
            isbnOnly.ExtractISBNFileContentMethod();
            Assert.Equal(new[] { "9780306406157" }, isbnOnly.ListISBN13);
            Assert.Null(isbnOnly.Title);
        }

        /// <summary>
        /// A PDB of two records: record 0 holds the PalmDOC and MOBI headers with an EXTH block,
        /// record 1 is the first (and only) image.
        /// </summary>
        private static byte[] Mobi(byte[] image)
        {
            // Collects the EXTH records; each is a big-endian type, a length that counts its own
            // eight header bytes, then the value, so "Dune" gets a length of 12.
            var exth = new MemoryStream();
            void Exth(int type, byte[] value)
            {
                exth.Write(BigEndian(type), 0, 4);
                exth.Write(BigEndian(value.Length + 8), 0, 4);
                exth.Write(value, 0, value.Length);
            }
            Exth(503, Encoding.UTF8.GetBytes("Dune"));
            Exth(100, Encoding.UTF8.GetBytes("Frank Herbert"));
            Exth(100, Encoding.UTF8.GetBytes("Brian Herbert"));
            Exth(101, Encoding.UTF8.GetBytes("Chilton"));
            Exth(104, Encoding.UTF8.GetBytes("0-306-40615-2"));
            // This record's value is a four-byte big-endian zero rather than text.
            Exth(202, BigEndian(0));
            // Reserves 16 bytes for the PalmDOC header and 232 for the MOBI header, which starts
            // at offset 16 with its magic; the 232 written at offset 20 matches the bytes
            // reserved.
            var record0 = new byte[16 + 232];
            Encoding.ASCII.GetBytes("MOBI").CopyTo(record0, 16);
            BigEndian(232).CopyTo(record0, 20);
            BigEndian(65001).CopyTo(record0, 28);
            BigEndian(1033).CopyTo(record0, 92);
            BigEndian(1).CopyTo(record0, 108);
            BigEndian(0x40).CopyTo(record0, 128);
            // The EXTH block goes right after those 248 bytes. Its length adds 12 for the magic,
            // length and count fields, and the count of 6 matches the six Exth calls above.
            record0 = record0.Concat(Encoding.ASCII.GetBytes("EXTH")).Concat(BigEndian((int)exth.Length + 12))
                .Concat(BigEndian(6)).Concat(exth.ToArray()).ToArray();
            // A 78-byte PDB header plus two 8-byte record-list entries; byte 77 is the low byte of
            // the record count.
            var pdb = new byte[78 + 16];
            Encoding.ASCII.GetBytes("BOOKMOBI").CopyTo(pdb, 60);
            pdb[77] = 2;
            // Record 0 begins right after the 94 bytes of header and list, and record 1, the
            // image, right after record 0.
            BigEndian(pdb.Length).CopyTo(pdb, 78);
            BigEndian(pdb.Length + record0.Length).CopyTo(pdb, 86);
            return pdb.Concat(record0).Concat(image).ToArray();
        }

        /// <summary>
        /// Reverses BitConverter's bytes, which gives big-endian order on a little-endian machine;
        /// 232 becomes 00 00 00 E8.
        /// </summary>
        private static byte[] BigEndian(int value)
        {
            return Enumerable.Reverse(BitConverter.GetBytes(value)).ToArray();
        }

        /// <summary>
        /// The PDF and DjVu readers read the thumb height from the settings once.
        /// </summary>
        private static void Settings()
        {
            // Keeps any container that already offers a settings service, such as one another test
            // left in the static ApplicationController.Container. Otherwise it installs a bare
            // container holding only a UserSettingsService built with null.
            if (ApplicationController.Container?.GetExportedValueOrDefault<IUserSettingsService>() == null)
            {
                var container = new CompositionContainer();
                container.ComposeExportedValue<IUserSettingsService>(new UserSettingsService(null));
                ApplicationController.Container = container;
            }
        }

        [Fact]
        public void PdfGivesTheInfoTitleAuthorPagesAndSubjectIsbn()
        {
            Settings();
            var path = Path.Combine(this.folder, "book.pdf");
            using (var document = new PdfDocument())
            {
                // One page, so NumberOfPages is expected as "1"; the ISBN-10 in Subject is
                // expected as the selected ISBN-13.
                document.AddPage();
                document.Info.Title = "Dune";
                document.Info.Author = "Frank Herbert";
                document.Info.Subject = "ISBN 0-306-40615-2";
                document.Save(path);
            }
            var book = new PDFBook(null, path, 0);

            book.ExtractMetaDataMethod();
            // A second retrieve reads the info again: the author is not listed twice.
            book.ExtractMetaDataMethod();

            Assert.Equal("Dune", book.Title);
            Assert.Equal("Frank Herbert", book.Authors.Single().Name);
            Assert.Equal("1", book.NumberOfPages);
            Assert.Equal("9780306406157", book.SelectedISBN13);

            // The page text, through the text tool and its page limit (the default settings).
            var text = new PDFBook(null, Write("text.pdf", "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n"
                + "2 0 obj<</Type/Pages/Kids[3 0 R]/Count 1>>endobj\n"
                + "3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 300 300]/Resources<</Font<</F1 4 0 R>>>>/Contents 5 0 R>>endobj\n"
                + "4 0 obj<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>endobj\n"
                + "5 0 obj<</Length 49>>stream\nBT /F1 12 Tf 20 200 Td (ISBN 0-306-40615-2) Tj ET\nendstream endobj\n"
                + "trailer<</Root 1 0 R>>\n%%EOF\n"), 0);
            // The content stream's Length of 49 is the byte count of the BT … ET line before its
            // newline, and that line draws the ISBN as page text; the file has objects and a
            // trailer but no xref table.
            text.ExtractISBNFileContentMethod();
            Assert.Equal(new[] { "9780306406157" }, text.ListISBN13);
        }

        [Fact]
        public void ChmDeepScanGivesThePageIsbnAndTheCover()
        {
            // The CHM and DjVu samples are read from the Data folder beside the test assembly
            // instead of being built here; an 8×12 cover identifies the expected image.
            var book = new CHMBook(null, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "book.chm"), 0);

            book.ExtractISBNFileContentMethod();
            book.ExtractCoverMethod(0);

            Assert.Equal(new[] { "9780306406157" }, book.ListISBN13);
            using (var cover = new Bitmap(book.LargeImage))
            {
                Assert.Equal(new Size(8, 12), cover.Size);
            }
        }

        [Fact]
        public void DjvuGivesCoverAndThumbFromTheFirstPage()
        {
            Settings();
            var book = new DJVUBook(null, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "book.djvu"), 0);

            book.ExtractThumbMethod();
            book.ExtractCoverMethod(0);

            using (var thumb = new Bitmap(new MemoryStream(book.Thumb)))
            using (var cover = new Bitmap(book.LargeImage))
            {
                // Instead of exact pixels, the centre of the thumb and one point of the cover must
                // each be more blue than red, which tolerates small differences in decoding and
                // scaling.
                Assert.All(new[] { thumb.GetPixel(thumb.Width / 2, thumb.Height / 2), cover.GetPixel(20, 30) }, c => Assert.True(c.B > c.R, c.ToString()));
            }
        }

        [Theory]
        [InlineData("epub")]
        [InlineData("fb2")]
        [InlineData("lrf")]
        [InlineData("mobi")]
        [InlineData("mp3")]
        public void DamagedFileGivesNothing(string extension)
        {
            // Holds 300 bytes of i × 37 wrapped to a byte. Since 37 is odd, the first 256 bytes
            // are all different; for example i = 7 gives 259, stored as 3.
            var path = Write("damaged." + extension, Enumerable.Range(0, 300).Select(i => (byte)(i * 37)).ToArray());
            ScanBook book;
            // Every reader runs with all four flags set; each branch assigns book, and mp3 falls
            // under default.
            switch (extension)
            {
                case "epub":
                    book = new EPUBBook(null, path, 0);
                    EPUBService.ExtractMetaData(true, true, true, true, book, 100);
                    break;
                case "fb2":
                    var fb2 = new FB2Book(null, path, 0);
                    FB2Service.ExtractMetaData(true, true, true, true, fb2, 100);
                    book = fb2;
                    break;
                case "lrf":
                    var lrf = new LRFBook(null, path, 0);
                    LRFService.ExtractMetaData(true, true, true, true, lrf, 100);
                    book = lrf;
                    break;
                case "mobi":
                    var mobi = new MOBIBook(null, path, 0);
                    MOBIService.ExtractMetaData(true, true, true, true, mobi);
                    book = mobi;
                    break;
                default:
                    var mp3 = new Mp3Book(null, path, 0);
                    Mp3Service.ExtractMetaData(true, true, true, true, mp3, 100);
                    book = mp3;
                    break;
            }

            // An exception escaping any reader fails the test; a passing run must leave title,
            // authors, ISBNs and both images empty.
            Assert.True(string.IsNullOrEmpty(book.Title));
            Assert.Empty(book.Authors);
            Assert.Empty(book.ListISBN13);
            Assert.Null(book.Thumb);
            Assert.Null(book.LargeImage);
        }
    }
}
