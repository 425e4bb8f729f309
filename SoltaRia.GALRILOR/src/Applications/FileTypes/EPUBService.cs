/*
 * Reads an EPUB file's package (OPF) document and fills a ScanBook with what it finds: ISBN-13
 * values, a cover image file, a JPEG thumbnail, Dublin Core metadata and a flattened table of
 * contents. Each public entry point ends in ExtractMetaDataOPF, which parses the OPF XML once and
 * then runs only the steps its flags switch on. ExtractThumb finds the cover, either from the
 * manifest or through a cover page, and ExtractTOC reads the NCX navigation file. The book is
 * opened again through ZipStorer by its FullPath each time an entry is needed. Most failures are
 * logged and leave the book partly filled rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Drawing;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using SoltaRia.GALRILOR.Applications.Services;
using ImageFormat = SoltaRia.GALRILOR.Resources.ImageFormat;

namespace SoltaRia.GALRILOR.Applications.FileTypes
{
    /// <summary>
    /// Holds only static members; the constructor does nothing and no instance state is used.
    /// </summary>
    public class EPUBService
    {
        #region Static properties

        /// <summary>
        /// The Dublin Core namespace; title, creator, identifier and the other dc:* metadata
        /// elements are looked up under it.
        /// </summary>
        private static readonly XNamespace dc = "http://purl.org/dc/elements/1.1/";
        /// <summary>
        /// The OPF package namespace, used for the metadata, manifest and item elements and for the
        /// opf:event attribute on dc:date.
        /// </summary>
        private static readonly XNamespace opf = "http://www.idpf.org/2007/opf";
        /// <summary>
        /// The NCX namespace, used by ExtractTOC and GetSubToc to walk navMap and navPoint
        /// elements.
        /// </summary>
        private static readonly XNamespace ncx = "http://www.daisy.org/z3986/2005/ncx/";
        private static string opffile;

        #endregion

        #region Static methods

        /// <summary>
        /// Reads each switch and the thumbnail height from the user settings and forwards them with
        /// the book to the flag-based overload.
        /// </summary>
        public static void ExtractMetaData(IUserSettingsService settingsService, EPUBBook scanbook)
        {
            ExtractMetaData(settingsService.ExtractISBNFileContent,
                            settingsService.ExtractThumb,
                            settingsService.ExtractCover,
                            settingsService.ExtractMetaData,
                            scanbook, settingsService.ThumbHeight);
        }

        /// <summary>
        /// Pulls the OPF text out of the archive and parses it, always asking for the table of
        /// contents; an unreadable archive yields an empty string, which ExtractMetaDataOPF treats
        /// as nothing to do.
        /// </summary>
        public static void ExtractMetaData(bool extractISBNFileContent, bool isExtractThumb, bool extractCover,
                                          bool extractMetaData, ScanBook scanbook, int thumbHeight)
        {
            var opf = UnZipOpf(scanbook.FullPath);
            ExtractMetaDataOPF(opf, extractISBNFileContent, isExtractThumb, extractCover, extractMetaData, true,
                               scanbook, thumbHeight);
        }

        /// <summary>
        /// xml is the OPF document text; isExtractTOC is only consulted when extractMetaData is
        /// set, because the TOC is gathered inside that branch.
        /// </summary>
        public static void ExtractMetaDataOPF(string xml, bool extractISBNFileContent, bool isExtractThumb, bool extractCover,
                                         bool extractMetaData, bool isExtractTOC, ScanBook scanbook, int thumbHeight)
        {
            try
            {
                // An empty document ends the method before anything on the book is touched.
                if (string.IsNullOrEmpty(xml))
                    return;

                const string regex = "(?<before>\\<dc-metadata.*\\>)";


                xml =
                    xml.Replace(
                        "<dc-metadata xmlns:opf=\"http://www.idpf.org/2007/opf\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\">",
                        "<dc-metadata xmlns:opf=\"http://www.idpf.org/2007/opf\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\">");

                xml = Regex.Replace(xml, regex, m => string.Format("{0}{1}{2}", m.Groups["before"].Value, HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(m.Groups["name"].Value)), m.Groups["after"].Value));


                using (TextReader reader = new StringReader(xml))
                {
                    // Parsing uses SafeReaderSettings, so a DOCTYPE in the OPF is accepted but no
                    // external resource is resolved.
                    var xdoc = XDocument.Load(XmlReader.Create(reader, SafeReaderSettings()));
                    if (xdoc.Root != null)
                    {
                        // Uses a nested dc-metadata element when present, otherwise the metadata
                        // element itself, so both layouts feed the same lookups below.
                        var metadata = from t in xdoc.Root.Elements(opf + "metadata") select t.Element(opf + "dc-metadata") ?? t;
                        if (metadata != null)
                        {
                            if (extractISBNFileContent || extractMetaData)
                            {
                                var identifier = from t in metadata.Elements(dc + "identifier") select t;
                                foreach (var item in identifier)
                                {
                                    if (!String.IsNullOrEmpty(item.Value))
                                    {
                                        // Each non-empty dc:identifier is passed to
                                        // TXTService.ExtractISBN13; a result already in ListISBN13
                                        // is skipped, and the addition is handed to
                                        // DispatchService.Dispatch rather than made directly.
                                        var isbn13 = TXTService.ExtractISBN13(item.Value);
                                        if (!String.IsNullOrEmpty(isbn13) &&
                                                              !scanbook.ListISBN13.Contains(isbn13))
                                            DispatchService.Dispatch(() => scanbook.ListISBN13.Add(isbn13));
                                    }
                                }
                                if (extractISBNFileContent)
                                {
                                   // With the file-content switch on, the whole OPF text is also
                                   // searched for ISBNs, not only the identifier elements.
                                   TXTService.ExtractISBN(xml, scanbook
                                            );
                                }
                            }

                            if (extractCover || isExtractThumb)
                            {
                                // Cover and thumbnail share one byte array from ExtractThumb; null
                                // means no cover was found and both steps are skipped.
                                var thumbdata = ExtractThumb(xdoc, scanbook);
                                if (thumbdata != null)
                                {
                                    using (var stream = new MemoryStream(thumbdata))
                                    {
                                        if (extractCover)
                                        {
                                            try
                                            {
                                                // The stream is rewound before each decoder reads
                                                // it, because the cover step and the thumbnail step
                                                // read the same MemoryStream in turn.
                                                stream.Position = 0;
                                                using (Image image = Image.FromStream(stream))
                                                {
                                                // GetTempFileName creates the file before Save
                                                // writes into it; LargeImage is set to that path
                                                // only after the save returns.
                                                string largeImageTmp = Path.GetTempFileName();
                                                image.Save(largeImageTmp);
                                                if (File.Exists(largeImageTmp))
                                                    scanbook.LargeImage = largeImageTmp;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Logger.Error(ex);
                                            }
                                        }

                                        if (isExtractThumb)
                                        {
                                            try
                                            {
                                                // Rewound again because the cover decode may have
                                                // left the position at the end.
                                                stream.Position = 0;
                                                // The WPF decoding sits in a local function, so the rest of the reader runs where WPF is missing.
                                                void DecodeThumb()
                                                {
                                                var src = new BitmapImage();
                                                src.BeginInit();
                                                // DecodePixelHeight scales while decoding and keeps
                                                // the aspect ratio: a 1200 by 1600 cover with
                                                // thumbHeight 200 gives a 150 by 200 bitmap.
                                                src.DecodePixelHeight = thumbHeight;
                                                src.StreamSource = stream;
                                                src.CacheOption = BitmapCacheOption.None;
                                                src.EndInit();
                                                // The conversion runs inside the using block, while
                                                // the stream the BitmapImage reads from is still
                                                // open.
                                                scanbook.Thumb = ImageHelper.ConvertImageToByteArray(src, ImageFormat.Jpeg);
                                                }
                                                DecodeThumb();
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Logger.Error(ex);
                                            }
                                        }
                                    }
                                }
                            }

                            if (extractMetaData)
                            {
                                // The TOC is read from the NCX in the archive, not from the OPF
                                // text passed in.
                                if (isExtractTOC)
                                    ExtractTOC(scanbook);

                                var title = from t in metadata.Elements(dc + "title") select t;
                                // Title, Publisher, Language and Description each take the first
                                // matching element, or an empty string when there is none.
                                scanbook.Title = title.FirstOrDefault() != null ? title.FirstOrDefault().Value : string.Empty;

                                var creator = from t in metadata.Elements(dc + "creator") select t;
                                // Each trimmed, non-empty creator becomes an author, added to the
                                // existing list without clearing it first, and the same holds for
                                // subjects added to Genres.
                                foreach (var item in creator)
                                {
                                    string author = item.Value.Trim();
                                    if (!string.IsNullOrEmpty(author))
                                        scanbook.Authors.Add(new BaseAuthorInfo(author));
                                }
                                var publisher = from t in metadata.Elements(dc + "publisher") select t;
                                scanbook.Publisher = publisher.FirstOrDefault() != null ? publisher.FirstOrDefault().Value : string.Empty;

                                var language = from t in metadata.Elements(dc + "language") select t;
                                scanbook.Language =
                                    language.FirstOrDefault() != null ? language.FirstOrDefault().Value : string.Empty;

                                var subject = from t in metadata.Elements(dc + "subject") select t;
                                foreach (var item in subject)
                                {
                                    string subjectname = item.Value.Trim();
                                    if (!string.IsNullOrEmpty(subjectname))
                                        scanbook.Genres.Add(subjectname);
                                }

                                var description = from t in metadata.Elements(dc + "description") select t;
                                scanbook.Description = description.FirstOrDefault() != null ? description.FirstOrDefault().Value : string.Empty;

                                // Only a dc:date whose opf:event ends with original-publication
                                // counts; without one, PublicationDate keeps its earlier value.
                                var date = from t in metadata.Elements(dc + "date") where t.Attribute(opf + "event") != null && t.Attribute(opf + "event").Value.EndsWith("original-publication") select t;
                                if (date.FirstOrDefault() != null)
                                {
                                    var publishDate = date.FirstOrDefault().Value;
                                    scanbook.PublicationDate = publishDate;
                                }
                                var identifiers = from t in metadata.Elements(dc + "identifier") select t;
                                // DetailUrl receives the first identifier's text, whatever kind of
                                // identifier it is.
                                scanbook.DetailUrl = identifiers.FirstOrDefault() != null ? identifiers.FirstOrDefault().Value : string.Empty;

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and ends extraction, keeping whatever was already set on
                // the book.
                Log.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Returns the raw cover bytes or null. The first manifest item whose media-type contains
        /// image/jpeg is taken as the cover reference; if none is found, regexes over the
        /// serialized document look for an item href followed by an attribute ending in jpg or
        /// jpeg.
        /// </summary>
        private static byte[] ExtractThumb(XDocument xdoc, ScanBook scanbook)
        {
            var manifest = from t in xdoc.Root.Elements(opf + "manifest") select t;
            if (manifest != null)
            {
                var coverfilename =
                     from t in manifest.Elements(opf + "item")
                     where t.Attribute("media-type") != null && t.Attribute("href") != null &&
                           t.Attribute("media-type").Value.ToLower().Contains("image/jpeg".ToLower())
                     select t.Attribute("href").Value;


                string cover = coverfilename.FirstOrDefault() ?? string.Empty;

                if (string.IsNullOrEmpty(cover))
                {
                    Regex imageRegex = new Regex("<manifest><item[^>]+href=\"([^\"]+)\"[^>]+jpe?g\"", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                    System.Text.RegularExpressions.Match match = imageRegex.Match(xdoc.ToString());
                    if (match.Success && match.Groups.Count > 1)
                        cover = match.Groups[1].Value;

                    // This looser pattern runs even when the first one matched, and its result
                    // overwrites the first when both match.
                    Regex imageRegex2 = new Regex("<item[^>]+href=\"([^\"]+)\"[^>]+jpe?g\"", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                    System.Text.RegularExpressions.Match match2 = imageRegex2.Match(xdoc.ToString());
                    if (match2.Success && match2.Groups.Count > 1)
                        cover = match2.Groups[1].Value;
                }

                if (!string.IsNullOrEmpty(cover))
                {

                    // A reference ending in .jpg or .jpeg is the image itself. Only its file name
                    // is used for the lookup, so images/cover.jpg is looked up as cover.jpg in any
                    // folder.
                    if (Path.GetExtension(cover).ToLower() == ".jpeg" || Path.GetExtension(cover).ToLower() == ".jpg")
                    {
                        return UnZipFile(scanbook.FullPath, Path.GetFileName(cover));
                    }

                    // Any other reference is read as a cover page and decoded with the system
                    // default encoding; a missing entry becomes an empty string, so neither
                    // pattern below matches.
                    var htmlcover = Encoding.Default.GetString(UnZipFile(scanbook.FullPath, Path.GetFileName(cover)) ?? new byte[0]);

                    // First looks for an SVG image link to a JPEG, then falls back to an img src;
                    // the first match found decides the file returned.
                    Regex imagehtmlRegex = new Regex("image:svg:href[^=]*=[^>]+\"([^\"]+)\"[^>]+jpe?g\"", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                    System.Text.RegularExpressions.Match imagehtmlmatch = imagehtmlRegex.Match(htmlcover);
                    string coverimage;

                    if (imagehtmlmatch.Success && imagehtmlmatch.Groups.Count > 1)
                    {
                        coverimage = imagehtmlmatch.Groups[1].Value;
                        return UnZipFile(scanbook.FullPath, Path.GetFileName(coverimage));
                    }

                    Regex imagehtmlRegex2 = new Regex("<img[^>]+src=\"([^\"]+)\"[^>]+jpe?g\"", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                    System.Text.RegularExpressions.Match imagehtmlmatch2 = imagehtmlRegex2.Match(htmlcover);

                    if (imagehtmlmatch2.Success && imagehtmlmatch2.Groups.Count > 1)
                    {
                        string image = imagehtmlmatch2.Groups[1].Value;
                        return UnZipFile(scanbook.FullPath, Path.GetFileName(image));
                    }
                }
            }

            return null;

        }

        /// <summary>
        /// Builds the TOC as one label per line in depth-first order, each parent before its
        /// children, with no indentation, so nesting is flattened.
        /// </summary>
        private static void ExtractTOC(ScanBook scanbook)
        {
            var toc = new StringBuilder();
            try
            {
                var ncxfile = UnZipNcx(scanbook.FullPath);
                // With no NCX in the archive the method returns before assigning TOC, so the
                // book's previous TOC stays.
                if (string.IsNullOrEmpty(ncxfile))
                    return;
                using (TextReader reader = new StringReader(ncxfile))
                {
                    var xdoc = XDocument.Load(XmlReader.Create(reader, SafeReaderSettings()));
                    if (xdoc.Root != null)
                    {
                        var navMap = from t in xdoc.Root.Elements(ncx + "navMap") select t;
                        if (navMap != null)
                        {
                            var navpoint = from t in navMap.Elements(ncx + "navPoint") select t;
                            foreach (var point in navpoint)
                            {
                                var navlabel = from t in point.Elements(ncx + "navLabel") select t;
                                var text = from t in navlabel.Elements(ncx + "text") select t;
                                // A navPoint without a label text adds an empty line, because
                                // AppendLine is given null.
                                toc.AppendLine(text.FirstOrDefault()?.Value);
                                GetSubToc(toc, point);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex);
            }
            // Runs after the catch as well, so a parse error partway through still stores the
            // lines collected so far.
            scanbook.TOC = toc.ToString();
        }

        /// <summary>
        /// Recurses into nested navPoint elements, appending each label before descending, so the
        /// depth is bounded only by the NCX nesting.
        /// </summary>
        private static void GetSubToc(StringBuilder toc, XElement parent)
        {
            var navpoint = from t in parent.Elements(ncx + "navPoint") select t;
            foreach (var point in navpoint)
            {
                var navlabel = from t in point.Elements(ncx + "navLabel") select t;
                var text = from t in navlabel.Elements(ncx + "text") select t;
                toc.AppendLine(text.FirstOrDefault()?.Value);
                GetSubToc(toc, point);
            }
        }

        /// <summary>
        /// DtdProcessing.Parse lets documents that declare a DTD load, where Prohibit would throw;
        /// the null resolver keeps external entities and DTDs from being fetched, and entity
        /// expansion is capped at ten million characters.
        /// </summary>
        private static XmlReaderSettings SafeReaderSettings()
        {
            return new XmlReaderSettings
                {
                    IgnoreWhitespace = true,
                    DtdProcessing = DtdProcessing.Parse,
                    MaxCharactersFromEntities = 10000000,
                    XmlResolver = null
                };
        }

        /// <summary>
        /// Returns the first .opf entry's text, matched case-insensitively by extension, or an
        /// empty string when there is none or reading fails.
        /// </summary>
        private static string UnZipOpf(string source)
        {
            try
            {
                using (var zipReader = ZipStorer.Open(source, FileAccess.Read))
                {
                    List<ZipStorer.ZipFileEntry> dir = zipReader.ReadCentralDir();
                    ZipStorer.ZipFileEntry entry = dir.Where(o => Path.GetExtension(o.FilenameInZip).ToLower() == ".opf")
                                                      .FirstOrDefault();
                    // The entry's name, not the entry itself, is what shows whether any entry
                    // matched.
                    if (!String.IsNullOrEmpty(entry.FilenameInZip))
                    {
                        // The buffer is presized to the entry's uncompressed size; the cast to int
                        // assumes the entry fits in that range.
                        using (var memory = new MemoryStream((int)entry.FileSize))
                        {
                            bool sucess = zipReader.ExtractFile(entry, memory);
                            if (sucess)
                            {
                                Encoding encoding = Encoding.UTF8;
                                string str = encoding.GetString(memory.ToArray());
                                if (!String.IsNullOrEmpty(str))
                                {
                                    string ch = str.Substring(0, 1);
                                    if (ch != "<")
                                        str = str.Remove(0, 1);
                                }
                                // Normalize brings the text to Unicode form C before it is parsed.
                                return str.Normalize();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Same lookup as UnZipOpf for the .ncx entry, but without the leading character removal or
        /// normalization, and errors are swallowed without logging.
        /// </summary>
        private static string UnZipNcx(string source)
        {
            try
            {
                using (var zipReader = ZipStorer.Open(source, FileAccess.Read))
                {
                    List<ZipStorer.ZipFileEntry> dir = zipReader.ReadCentralDir();
                    ZipStorer.ZipFileEntry entry = dir.Where(o => Path.GetExtension(o.FilenameInZip).ToLower() == ".ncx")
                                                      .FirstOrDefault();
                    if (!String.IsNullOrEmpty(entry.FilenameInZip))
                    {
                        using (var memory = new MemoryStream((int)entry.FileSize))
                        {
                            bool sucess = zipReader.ExtractFile(entry, memory);
                            if (sucess)
                            {
                                Encoding encoding = Encoding.UTF8;
                                string result = encoding.GetString(memory.ToArray());
                                return result;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Matches entries by file name alone, ignoring folders, with a case-sensitive comparison;
        /// when two folders hold the same name, the first entry in the central directory wins, and
        /// null means not found or not extracted.
        /// </summary>
        private static byte[] UnZipFile(string source, string filename)
        {
            try
            {
                using (var zipReader = ZipStorer.Open(source, FileAccess.Read))
                {
                    List<ZipStorer.ZipFileEntry> dir = zipReader.ReadCentralDir();
                    ZipStorer.ZipFileEntry entry = dir.Where(o => Path.GetFileName(o.FilenameInZip).CompareTo(filename) == 0)
                                                      .FirstOrDefault();
                    if (!String.IsNullOrEmpty(entry.FilenameInZip))
                    {
                        using (var memory = new MemoryStream((int)entry.FileSize))
                        {
                            bool sucess = zipReader.ExtractFile(entry, memory);
                            if (sucess)
                                return memory.ToArray();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex);
            }
            return null;
        }

        #endregion

        public EPUBService() {

            }
    }
}
