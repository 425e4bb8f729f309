/*
 * Scans an LRF e-book file into an LRFBook. ExtractMetaData checks the 8-byte marker and walks the
 * fixed header to find the version, the compressed metadata count, the metadata size cap and the
 * thumbnail size. It then inflates the zlib metadata into XML markup. Depending on the flags,
 * ExtractISBN and ExtractMetaDataBody pull fields out of that markup with regular expressions, and
 * the image stored right after the metadata is saved as a cover file, decoded into a JPEG
 * thumbnail, or both. The settings overload only unpacks IUserSettingsService into the flag
 * overload, and parsing failures stop the current step without reaching the caller.
 */
namespace SoltaRia.GALRILOR.Applications.FileTypes
{
    using SoltaRia.GALRILOR.Applications.Services;
    using ImageFormat = SoltaRia.GALRILOR.Resources.ImageFormat;
    using System;
    using System.Drawing;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Xml;
    using zlib;

    /// <summary>
    /// Has no fields: each call works only on its arguments and the file at scanbook.FullPath, and
    /// reports results by setting properties of the LRFBook passed in.
    /// </summary>
    public class LRFService
    {
        
        /// <summary>
        /// Looks for an ISBN in META tags of the metadata markup, first with the Name attribute
        /// before content and then with content before Name, so both passes may add an entry. A
        /// valid ISBN-10 is stored in its ISBN-13 form, a valid ISBN-13 as it is, and a value
        /// failing both checks is dropped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExtractISBN(string xml, LRFBook scanbook)
        {
            
            // Case-sensitive, and only the first matching tag is used; the lazy group stops at the
            // first closing quote, and because . does not cross line breaks the value itself must
            // sit on one line.
            string pattern = "<META[^>]*Name=\"ISBN\"[^>]*content=\"(.*?)\"[^>]*>";
            Regex regex = new Regex(pattern);
            Match match = regex.Match(xml);
            if (match.Success && (match.Groups.Count > 0))
            {
                string isbn = match.Groups[1].Value;
                // Example: a content value of "ISBN 0-306-40615-2" becomes "0306406152" once the
                // prefix and hyphens are removed and the leftover space is trimmed; spaces inside
                // the number are not removed.
                isbn = isbn.Replace("ISBN", string.Empty).Replace("-", string.Empty).Trim();
                if (!string.IsNullOrEmpty(isbn))
                {
                    if (ISBN.CheckISBN10(isbn))
                    {
                        string isbn13 = ISBN.ConvertISBN10ToISBN13(isbn);
                        // The list is changed through DispatchService.Dispatch, and the Contains
                        // test sits inside the delegate, so the duplicate check runs right before
                        // the add and each ISBN-13 appears once even when both patterns find it.
                        DispatchService.Dispatch(delegate
                            {
                                if (!scanbook.ListISBN13.Contains(isbn13))
                                {
                                    scanbook.ListISBN13.Add(isbn13);
                                }
                            });
                    }
                    else if (ISBN.CheckISBN13(isbn))
                    {
                       
                            DispatchService.Dispatch(delegate
                                {
                                    if (!scanbook.ListISBN13.Contains(isbn))
                                    {
                                        scanbook.ListISBN13.Add(isbn);
                                    }
                                });
                            
                        }
                }
            }
            // Same extraction for META tags whose content attribute comes before Name, which the
            // first pattern cannot match.
            string pattern_isbn10 = "<META[^>]*content=\"(.*?)\"[^>]*Name=\"ISBN\"[^>]*>";

            Regex regex2 = new Regex(pattern_isbn10);
            Match match2 = regex2.Match(xml);
            if (match2.Success && (match2.Groups.Count > 0))
            {
                string  isbn = match2.Groups[1].Value;
                isbn = isbn.Replace("ISBN", string.Empty).Replace("-", string.Empty).Trim();
                if (!string.IsNullOrEmpty(isbn))
                {
                    if (ISBN.CheckISBN10(isbn))
                    {
                        string isbn13 = ISBN.ConvertISBN10ToISBN13(isbn);
                        DispatchService.Dispatch(delegate
                        {
                            if (!scanbook.ListISBN13.Contains(isbn13))
                            {
                                scanbook.ListISBN13.Add(isbn13);
                            }
                        });
                        return;
                    }
                    else if (ISBN.CheckISBN13(isbn))
                    {
                        DispatchService.Dispatch(delegate
                        {
                            if (!scanbook.ListISBN13.Contains(isbn))
                            {
                                scanbook.ListISBN13.Add(isbn);
                            }
                        });
                    }
                }
            }
        }

        
        /// <summary>
        /// Entry point that takes every switch and the thumbnail height from the user settings.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExtractMetaData(GALRILOR.Applications.Services.IUserSettingsService settingsService, LRFBook scanbook)
        {
            // Arguments follow the flag overload's parameter order; the four bools share one type,
            // so swapping two would still compile and change which steps run.
            ExtractMetaData(settingsService.ExtractISBNFileContent, settingsService.ExtractThumb, settingsService.ExtractCover, settingsService.ExtractMetaData, scanbook, settingsService.ThumbHeight);
        }

        /// <summary>
        /// Reads the file in one forward pass: header, then compressed metadata, then the image.
        /// ExtractISBNFileContent enables only the ISBN search, ExtractMetaData enables the ISBN
        /// search plus the other fields, and ExtractThumb or ExtractCover only take effect for
        /// versions above 800 with a nonzero thumbnail size.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExtractMetaData(bool ExtractISBNFileContent, bool ExtractThumb, bool ExtractCover, bool ExtractMetaData, LRFBook scanbook, int ThumbHeight)
        {
            string xml = string.Empty;
            // Any exception reaching the outer catch, such as a file that cannot be opened or a
            // header shorter than the fields read, is swallowed, and the book keeps whatever was
            // set before the failure.
            try
            {

                // Opened read-only with FileMode.Open, so a missing file throws here; the using
                // block closes the file on every path, including the early return.
                using (FileStream fs = new FileStream(scanbook.FullPath, FileMode.Open, FileAccess.Read))
                {


                    BinaryReader binaryReader = null;
                    uint bookMetaFileIndex = 0;
                    ushort thumbFlag = 0;
                    uint thumbSize = 0;

                    if (fs != null)
                    {
                        binaryReader = new BinaryReader(fs);
                    }

                    byte[] headerinfo = new byte[8];
                    /*                         L    R    F\0*/
                    byte[] cMARKER = new byte[8] { 0x4C, 0x00, 0x52, 0x00, 0x46, 0x00, 0x00, 0x00 };
                    // A file shorter than 8 bytes leaves trailing zeros in headerinfo, so the
                    // marker check fails and the method returns without touching the book.
                    fs.Read(headerinfo, 0, 8);
                    StringBuilder metaInfo = new StringBuilder();
                    metaInfo.AppendLine("Header1 : " + headerinfo[0].ToString("x2") + " " + headerinfo[1].ToString("x2") + " " + headerinfo[2].ToString("x2") + " " + headerinfo[3].ToString("x2") + " " + headerinfo[4].ToString("x2") + " " + headerinfo[5].ToString("x2") + " " + headerinfo[7].ToString("x2") + " " + headerinfo[0].ToString("x2"));

                    if (!ACompare(headerinfo, cMARKER, 8))
                    {
                        return;
                    }
                    //marker masını topladıktan sonra gelen 2 baytlık version bilgisini yazıyoruz.

                    ushort version = binaryReader.ReadUInt16();
                    metaInfo.AppendLine("Version : " + version.ToString("x2"));

                    ushort reserved = binaryReader.ReadUInt16();
                    metaInfo.AppendLine("Reserved : " + reserved.ToString("x2"));
                    uint offsetFirstPart = binaryReader.ReadUInt32();
                    metaInfo.AppendLine("Offset First Part : " + offsetFirstPart.ToString("x2"));
                    ulong rootIndexUT16 = binaryReader.ReadUInt64();
                    metaInfo.AppendLine("Root Index UT16 : " + rootIndexUT16.ToString("x2"));
                    ulong dataSize = binaryReader.ReadUInt64();
                    metaInfo.AppendLine("Data Size : " + dataSize.ToString("x2"));
                    metaInfo.AppendLine("Object Count :" + binaryReader.ReadUInt32().ToString("x2"));
                    byte bufferMarker = binaryReader.ReadByte();
                    metaInfo.AppendLine("Buffer Marker : " + bufferMarker.ToString("x2"));
                    metaInfo.AppendLine("Encryption Key :" + binaryReader.ReadByte().ToString("x2"));
                    ushort compressionFlag = binaryReader.ReadUInt16();
                    metaInfo.AppendLine("Compression Flag : " + compressionFlag.ToString("x2"));

                    metaInfo.AppendLine("unknown1 :" + binaryReader.ReadUInt16().ToString("x2"));

                    ushort pageNumber = binaryReader.ReadUInt16();
                    metaInfo.AppendLine("Page Number : " + pageNumber.ToString("x2"));
                    ushort tocIndex = binaryReader.ReadUInt16();
                    metaInfo.AppendLine("Toc Index : " + tocIndex.ToString("x2"));

                    byte unknown2 = binaryReader.ReadByte();
                    metaInfo.AppendLine("Unknown2 : " + unknown2.ToString("x2"));

                    // Position trace: the 8-byte marker and the fields read above end at offset
                    // 47, and skipping 21 bytes lands on offset 68, where the metadata fields
                    // begin.
                    fs.Seek(21, System.IO.SeekOrigin.Current);
                    metaInfo.AppendLine("Fillers skipped");

                    uint filler1_metaOffset = binaryReader.ReadUInt32();
                    metaInfo.AppendLine("Filler1 Metaoffset : " + filler1_metaOffset.ToString("x2"));
                    uint filler2_metaLength = binaryReader.ReadUInt32();
                    metaInfo.AppendLine("Filler2 MetaLength : " + filler2_metaLength.ToString("x2"));
                    // This count decides both whether the meta index field is present and how many
                    // bytes of compressed metadata are read after the header.
                    ushort filler3_metaCount = binaryReader.ReadUInt16();
                    metaInfo.AppendLine("Filler3 MetaCount : " + filler3_metaCount.ToString("x2"));

                    // Versions above 800 carry 6 more bytes, a 2-byte flag and a 4-byte thumbnail
                    // size; for older files thumbSize stays 0 and the image step is skipped.
                    if (version > 800)
                    {
                        thumbFlag = binaryReader.ReadUInt16();
                        
                        thumbSize = binaryReader.ReadUInt32();
                        metaInfo.AppendLine("Thumb Flag : " + thumbFlag.ToString("x2"));
                        metaInfo.AppendLine("Thumb Size : " + thumbSize.ToString("x2"));

                    }
                    // Worked example: a version 1000 file with a nonzero meta count ends its
                    // header at 68 + 10 + 6 + 4 = 88; without the thumbnail fields it would end at
                    // 82.
                    if (filler3_metaCount > 0)
                    {
                        // Used below as the upper bound on the inflated metadata size.
                        bookMetaFileIndex = binaryReader.ReadUInt32();
                        metaInfo.AppendLine("Book Meta File Index : " + bookMetaFileIndex.ToString("x2"));
                    }

                    //end of file header part

                    long headerLength = fs.Position;

                    // The header is read again into file_header_lrf, then the position is set back
                    // to headerLength so the metadata read starts right after the header.
                    fs.Seek(0, System.IO.SeekOrigin.Begin);
                    byte[] file_header_lrf = new byte[headerLength];
                    fs.Read(file_header_lrf, 0, (int)headerLength);
                    fs.Seek(headerLength, System.IO.SeekOrigin.Begin);
                    // Reads the count minus 4 bytes: with a count of 500 after an 88-byte header
                    // that is 496 bytes, leaving the stream at offset 584, where the image starts.
                    // A count below 4 makes the array size negative, which throws outside the
                    // inner try and ends the whole scan.
                    byte[] metadata = new byte[filler3_metaCount - 4];
                    fs.Read(metadata, 0, filler3_metaCount - 4);
                    try
                    {
                        int readByte = 0;
                        int endOfByte = -1;
                        using (MemoryStream ms = new MemoryStream())
                        {

                            // ZInputStream inflates the zlib data one byte per Read call and
                            // returns -1 at the end, which the loop uses as its stop value.
                            ZInputStream zinputStream = new ZInputStream(new MemoryStream(metadata));

                            while (endOfByte != (readByte = zinputStream.Read()))
                            {
                                // Caps the inflated size at bookMetaFileIndex bytes: with a cap of
                                // 1000, exactly 1000 bytes pass, while a 1001st byte throws and
                                // the inner catch skips the metadata steps. A cap of 0 rejects any
                                // non-empty output.
                                if (ms.Length >= bookMetaFileIndex)
                                {
                                    zinputStream.Close();
                                    throw new InvalidDataException("Book meta data is larger than the size given in the header.");
                                }
                                byte byteToWrite = (byte)readByte;
                                ms.WriteByte(byteToWrite);
                                
                            }

                            zinputStream.Close();
                            
                            // Needed because after writing, the position is at the end and the XML
                            // reader would see no data.
                            ms.Position = 0;
                            var xmlTextReader = new XmlTextReader(ms);
                            var sb = new StringBuilder();
                            // ReadInnerXml returns a node's inner markup and moves the reader past
                            // that node, so the loop gathers the content of the top-level nodes
                            // rather than visiting every child; the regexes then scan that markup
                            // as text.
                            while (xmlTextReader.Read())
                            {
                                sb.Append(xmlTextReader.ReadInnerXml());
                                
                            }
                            // The ISBN search runs when either flag is set, while the other fields
                            // are filled only with ExtractMetaData.
                            if (ExtractMetaData|| ExtractISBNFileContent)
                            {
                                ExtractISBN(sb.ToString(), scanbook);
                            }

                            if (ExtractMetaData)
                            {
                                xml = sb.ToString();
                                ExtractMetaDataBody(scanbook, xml);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        

                        // A decompression or XML error ends only the metadata step: the message
                        // goes into a local and is not reported, and the image step below still
                        // runs on the open file.
                        var exx = string.Concat("ExtractXML: ", ex.Message);
                    }
                    
                    // The image bytes start wherever the metadata read left the stream, so this
                    // step depends on the header and metadata reads above running first and in
                    // order.
                    if ((version > 800) && (thumbSize > 0))
                    {
                        // Clamps the read to what remains in the file: a thumbSize of 20000 with
                        // 5000 bytes left reads 5000, and Math.Max keeps the length at 0 if the
                        // position is already past the end.
                        int imageLength = (int)Math.Min((long)thumbSize, Math.Max(0L, fs.Length - fs.Position));
                        byte[] imageByteArray = new byte[imageLength];
                        fs.Read(imageByteArray, 0, imageLength);
                        if (imageByteArray != null)
                        {
                            if (ExtractThumb || ExtractCover)
                            {
                                
                                // One in-memory stream serves both the cover and the thumbnail, so
                                // each of them resets Position to 0 before decoding.
                                using (MemoryStream imageStream = new MemoryStream(imageByteArray))
                                {
                                    if (ExtractCover)
                                    {
                                        try
                                        {
                                            imageStream.Position = 0;
                                            using (System.Drawing.Image img = System.Drawing.Image.FromStream(imageStream))
                                            if (img != null)
                                            {
                                                // GetTempFileName creates a new empty file that Save
                                                // then writes over, and LargeImage receives that
                                                // path only if the file exists afterwards.
                                                string filename = Path.GetTempFileName();
                                                img.Save(filename);
                                                if (File.Exists(filename))
                                                {
                                                    scanbook.LargeImage = filename;
                                                }
                                            }


                                        }
                                        catch (Exception sys)
                                        {
                                            // A cover that System.Drawing cannot decode is logged,
                                            // and the thumbnail attempt still goes ahead.
                                            Log.Logger.Error(sys);
                                        }
                                    }
                                    if (ExtractThumb)
                                    {
                                        try
                                        {
                                            // Needed because decoding the cover above has moved
                                            // the position.
                                            imageStream.Position = 0;
                                            // The WPF decoding sits in a local function, so the rest of the reader runs where WPF is missing.
                                            void DecodeThumb()
                                            {
                                            BitmapImage myBitmapImage = new BitmapImage();
                                            myBitmapImage.BeginInit();
                                            // Only the height is set, so WPF scales the width to
                                            // keep the aspect ratio: a 600-pixel-tall cover with
                                            // ThumbHeight 150 decodes at 150 pixels high.
                                            myBitmapImage.DecodePixelHeight = ThumbHeight;
                                            myBitmapImage.StreamSource = imageStream;
                                            // With BitmapCacheOption.None the bitmap reads from
                                            // imageStream when it is used, so the conversion below
                                            // has to run before the using block disposes the
                                            // stream.
                                            myBitmapImage.CacheOption = BitmapCacheOption.None;
                                            myBitmapImage.EndInit();
                                            // Stores the thumbnail as the JPEG bytes that
                                            // ImageHelper produces from the decoded bitmap.
                                            scanbook.Thumb = ImageHelper.ConvertImageToByteArray(myBitmapImage, ImageFormat.Jpeg);
                                            myBitmapImage = null;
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
                    }
                    metaInfo = null;
                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Fills LRFBook fields from the metadata markup with one case-sensitive regex per tag.
        /// Each pattern only matches a tag whose content has no line break and takes the first
        /// occurrence, except Subject, which takes all of them. A field is set only when its
        /// trimmed value is non-empty, so empty or missing tags leave earlier values in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExtractMetaDataBody(LRFBook scanbook, string xml)
        {

            string pattern = "<Title[^>]*>(.*?)</Title>";
            Regex regex = new Regex(pattern);
            Match match = regex.Match(xml);
            // Example: <Title reading="x"> My Book </Title> gives "My Book"; the [^>]* part lets
            // attributes follow the tag name.
            if (match.Success && (match.Groups.Count > 0))
            {
                string title = match.Groups[1].Value;
                title = title.Trim();
                if (!string.IsNullOrEmpty(title))
                {
                    scanbook.Title = title;
                }
            }
            // Only the first Author tag is read, and its whole text becomes one BaseAuthorInfo
            // without splitting.
            string patternAuthor = "<Author[^>]*>(.*?)</Author>";
            Regex regexAuthor = new Regex(patternAuthor);
            Match matchAuthor = regexAuthor.Match(xml);
            if (matchAuthor.Success && (matchAuthor.Groups.Count > 0))
            {
                string author = matchAuthor.Groups[1].Value.Trim();
                if (!string.IsNullOrEmpty(author))
                {
                    scanbook.Authors.Add(new BaseAuthorInfo(author));
                }
            }
            string patternPublisher = "<Publisher[^>]*>(.*?)</Publisher>";
            Regex regexPublisher = new Regex(patternPublisher);
            Match matchPublisher = regexPublisher.Match(xml);
            if (matchPublisher.Success && (matchPublisher.Groups.Count > 0))
            {
                string publisher = matchPublisher.Groups[1].Value.Trim();
                if (!string.IsNullOrEmpty(publisher))
                {
                    scanbook.Publisher = publisher;
                }
            }
            string patternLanguage = "<Language[^>]*>(.*?)</Language>";
            Regex regexLanguage = new Regex(patternLanguage);
            Match matchLanguage = regexLanguage.Match(xml);
            if (matchLanguage.Success && (matchLanguage.Groups.Count > 0))
            {
                string language = matchLanguage.Groups[1].Value.Trim();
                if (!string.IsNullOrEmpty(language))
                {
                    scanbook.Language = language;
                }
            }
            //Subject
            string patternGenre = "<Subject[^>]*>(.*?)</Subject>";
            Regex regexGenre = new Regex(patternGenre);
            // Every Subject tag adds its own genre in document order, with no duplicate check
            // here.
            MatchCollection matchesGenre = regexGenre.Matches(xml);
            foreach (Match matchGenre in matchesGenre)
            {
                if (matchGenre.Success && (matchGenre.Groups.Count > 0))
                {
                    string genre = matchGenre.Groups[1].Value.Trim();
                    if (!string.IsNullOrEmpty(genre))
                    {
                        scanbook.Genres.Add(genre);
                    }
                }
            }
            //Publication Date

            string patternPublicDate = "<PublicationDate[^>]*>(.*?)</PublicationDate>";
            Regex regexPublicDate = new Regex(patternPublicDate);
            Match matchPublicDate = regexPublicDate.Match(xml);
            if (matchPublicDate.Success && (matchPublicDate.Groups.Count > 0))
            {
                string pubDate = matchPublicDate.Groups[1].Value.Trim();
                if (!string.IsNullOrEmpty(pubDate))
                {
                    // Kept as the raw text, without any date parsing.
                    scanbook.PublicationDate = pubDate;
                }
            }
            //Summary
            string patternSummary = "<FreeText[^>]*>(.*?)</FreeText>";
            // The FreeText tag supplies the book's description.
            Regex regexSummary = new Regex(patternSummary);
            Match matchSummary = regexSummary.Match(xml);
            if (matchSummary.Success && (matchSummary.Groups.Count > 0))
            {
                string description = matchSummary.Groups[1].Value.Trim();
                if (!string.IsNullOrEmpty(description))
                {
                    scanbook.Description = description;
                }
            }
            //PageCount
            string patternPageCount = "<PageCount[^>]*>(.*?)</PageCount>";
            Regex regexPageCount = new Regex(patternPageCount);
            Match matchPageCount = regexPageCount.Match(xml);
            if (matchPageCount.Success && (matchPageCount.Groups.Count > 0))
            {
                string pageCount = matchPageCount.Groups[1].Value;
                pageCount = pageCount.Trim();
                if (!string.IsNullOrEmpty(pageCount))
                {
                    // Stored as text; nothing here parses it, so a non-numeric value is accepted
                    // as it is.
                    scanbook.NumberOfPages = pageCount;
                }
            }
        }

        /// <summary>
        /// Returns true when the first N bytes of A and B are equal, stopping at the first
        /// difference; both arrays need at least N elements or indexing throws. The header check
        /// calls it with N = 8 on two 8-byte arrays.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ACompare(byte[] A, byte[] B, int N)
        {

                for (int i = 0; i < N; i++)
                {
                    if (A[i] != B[i])
                    {
                        return false;
                    }
                }
                return true;

        }

    }
}
