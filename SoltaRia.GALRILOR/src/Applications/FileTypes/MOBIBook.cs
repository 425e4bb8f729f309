/*
 * Reads a MOBI e-book's title, authors, publisher, language, publication date, description, ISBN,
 * thumbnail and cover into a ScanBook. Each MOBIBook Extract override calls the five-argument
 * MOBIService.ExtractMetaData, whose flags are ISBN content, thumb, cover and metadata, in that
 * order. The single-flag overrides set one flag; ExtractDataMethod takes all four flags from user
 * settings and reads everything in one pass. The service opens the file once as a BookItem and
 * copies only the fields whose flag is set. Some overrides then call the base method after the
 * MOBI values are stored.
 */
using SoltaRia.GALRILOR.Applications.Services;
using System;
using System.IO;
using SoltaRia.GALRILOR.Applications.DataAccess;
using SoltaRia.GALRILOR.Applications.Scan.FileTypes.LRF;
using SoltaRia.GALRILOR.Applications.Scan.FileTypes.MOBI;
using SoltaRia.GALRILOR.Applications.Scan.FileTypes.MOBI.Internal;
using SoltaRia.GALRILOR.Applications.Scan.FileTypes.XPS;
using SoltaRia.GALRILOR.BC.FileFormatOperation.HelperClasses;
using SoltaRia.GALRILOR.Domain.Services;
using System.Drawing;
using System.Web;
using com.amazon.system.io;
using com.mobipocket.common.library.reader;
using com.amazon.system.io.Internal;
using com.mobipocket.common.filesystem;


namespace SoltaRia.GALRILOR.Applications.FileTypes
{
    public class MOBIBook : ScanBook
    {

        public MOBIBook(object view, String file, Int64 size)
            : base(view, file, size)
        {
        }


        public override void ExtractThumbMethod()
        {
            // Only the thumb flag is true, so no other field is read.
            MOBIService.ExtractMetaData(false, true, false, false, this);
        }

        /// <summary>
        /// This returns true without inspecting the file, so failures show up only during
        /// extraction.
        /// </summary>
        public override bool CanExtractThumb()
        {
            return true;
        }
        public override void ExtractISBNFileContentMethod()
        {
            MOBIService.ExtractMetaData(true, false, false, false, this);
            // The ISBN from the MOBI header is added to the book before the base method runs.
            base.ExtractISBNFileContentMethod();

        }

        public override bool CanExtractISBNFileContent()
        {
            return true;
        }

        /// <summary>
        /// Sets the Cover from the scanbook file.
        /// </summary>
        public override void ExtractCoverMethod(int pagenumber)
        {
            MOBIService.ExtractMetaData(false, false, true, false, this);

        }

        /// <summary>
        /// Sets the metadata from the scanbook file.
        /// </summary>
        public override void ExtractMetaDataMethod()
        {
            // Only the metadata flag is set, but the metadata branch also adds the ISBN, because
            // the ISBN step runs when either flag is true.
            MOBIService.ExtractMetaData(false, false, false, true, this);
            base.ExtractMetaDataMethod();

        }
        public override bool CanExtractMetaData()
        {
            return true;
        }

        public override void ExtractDataMethod()
        {
            // The flags come from the settings, so every enabled kind of extraction shares one
            // opened BookItem.
            MOBIService.ExtractMetaData(SettingService, this);
            base.ExtractDataMethod();
        }

        public override bool CanExtractData()
        {
            return true;
        }

        /// <summary>
        /// A new relative Uri into the resources assembly is built on each get.
        /// </summary>
        public override Uri DefaultImage { get { return new Uri(@"/SoltaRia.GALRILOR.Resources;component/FileTypes/MOBI220.png",
            UriKind.Relative); } }
    }

    public class MOBIService
    {
        public static void ExtractMetaData(IUserSettingsService settingsService, 
            MOBIBook scanbook)
        {
            // The arguments are passed in the order the bool overload expects: ISBN content,
            // thumb, cover, metadata.
            ExtractMetaData(settingsService.ExtractISBNFileContent,
                            settingsService.ExtractThumb,
                            settingsService.ExtractCover,
                            settingsService.ExtractMetaData,
                            scanbook);


        }

        /// <summary>
        /// This returns capture group 1 followed by "; ", or an empty string when the match failed
        /// or has no group; for example, a group of "Smith" gives "Smith; ".
        /// </summary>
        private static string AddSemiColon(
            System.Text.RegularExpressions.Match match)
        {
            if (match.Success && match.Groups.Count > 1)
            {
                return match.Groups[1].Value + "; ";
            }
            return string.Empty;
        }


        public static void ExtractMetaData(
            bool extractISBNFileContent,
            bool extractThumb,
            bool extractCover,
            bool extractMetaData, 
            MOBIBook scanbook)
        {

            // Any exception thrown here ends the extraction, and its message goes to a local that
            // is not used. Fields already assigned to scanbook keep their values.
            try
            {

                SoltaRia.GALRILOR.Applications.Scan.FileTypes.MOBI.FileFactory f
                    = new SoltaRia.GALRILOR.Applications.Scan.FileTypes.MOBI.FileFactory();

                FileConnectionPDBFactory pdb = new FileConnectionPDBFactory(f);

                // BookItem reads the file at FullPath through the PDB connection factory built on
                // FileFactory. Every later read in this method goes through this item.
                BookItem item = new BookItem(scanbook.FullPath, pdb);

                if (extractMetaData)
                {
                    string t = Helper.RemoveSpaces(item.Title);
                    // HTML entities in the stored title, such as &amp;, become plain characters.
                    scanbook.Title = HttpUtility.HtmlDecode(t);

                    // A null author array is skipped. Each name is trimmed and then HTML-decoded,
                    // and an empty result is dropped, so an author of "   " adds nothing.
                    string[] authors = item.getMetaData().authors;
                    if (authors != null)
                    {
                        foreach (string author in authors)
                        {
                            string sauthor = author.Trim();
                            sauthor = HttpUtility.HtmlDecode(sauthor);

                            if (!string.IsNullOrEmpty(sauthor))
                            {
                                scanbook.Authors.Add(new BaseAuthorInfo(sauthor));
                            }
                        }
                    }

                    scanbook.Publisher = Helper.RemoveSpaces(item.Publisher);
                    scanbook.Publisher = HttpUtility.HtmlDecode(scanbook.Publisher);

                    // GetCultureInfo throws for a locale name it does not recognise. The empty
                    // catch then leaves Language unchanged, and the rest of the metadata is still
                    // read.
                    try
                    {
                        System.Globalization.CultureInfo ci = 
                            System.Globalization.CultureInfo.GetCultureInfo(item.Locale);

                        scanbook.Language = ci.DisplayName;
                    }
                    catch { }


                    // The date is parsed first with the current culture and then with en-US. A
                    // successful parse is stored as dt.ToString() in the current culture. If both
                    // parses fail, PublicationDate stays unchanged.
                    if (!string.IsNullOrEmpty(item.PublishingDate))
                    {
                        DateTime dt = DateTime.Now;
                        if (DateTime.TryParse(item.PublishingDate, out dt))
                        {
                            scanbook.PublicationDate = dt.ToString();
                        }
                        else
                        {
                            System.Globalization.CultureInfo enUS = 
                                System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                            System.Globalization.DateTimeStyles styles =
                                System.Globalization.DateTimeStyles.None;
                            if (DateTime.TryParse(item.PublishingDate, enUS, styles, out dt))
                            {
                                scanbook.PublicationDate = dt.ToString();
                            }
                        }
                    }

                    string description = item.Description;
                    scanbook.Description = description;

                }

                // The ISBN is added when either the metadata flag or the ISBN flag is set.
                if (extractMetaData || extractISBNFileContent)
                {
                    scanbook.AddISBN13FromString(item.ISBN);
                }

                if (extractThumb)
                {
                    var thumb = item.Thumb;

                    if (thumb != null)
                    {
                        // BlockCopy counts bytes, and each element here is one byte, so the length
                        // in elements is also the byte count.
                        byte[] bThumb = new byte[thumb.Length];
                        Buffer.BlockCopy(thumb, 0, bThumb, 0, thumb.Length);

                        scanbook.Thumb = bThumb;
                    }
                }

                if (extractCover)
                {
                    sbyte[] cover = item.Cover;

                    if (cover != null)
                    {
                        // BlockCopy copies the raw bit pattern from sbyte to byte, so -1 becomes
                        // 255 and -128 becomes 128. This keeps the image bytes intact.
                        byte[] bCover = new byte[cover.Length];
                        Buffer.BlockCopy(cover, 0, bCover, 0, cover.Length);
                        using (MemoryStream memory = new MemoryStream(bCover))
                        {
                            memory.Position = 0;
                            try
                            {
                                // GetTempFileName creates an empty file, and the decoded image is
                                // saved over it. Nothing here deletes it; the path is kept only in
                                // scanbook.LargeImage.
                                using (var bitmap = Image.FromStream(memory))
                                {
                                string file = Path.GetTempFileName();
                                bitmap.Save(file);
                                if (File.Exists(file))
                                {
                                    scanbook.LargeImage = file;
                                }
                                }
                            }
                            catch(Exception ex)
                            {
                                // Decode or save failures are logged, and only the cover is lost;
                                // values set earlier are kept.
                                SoltaRia.GALRILOR.Applications.Log.Logger.Error(ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string s = ex.Message;
            }
        }


        public static void ExtractMetaData2(
            bool ExtractISBNFileContent,
            bool ExtractThumb,
            bool ExtractCover,
            bool ExtractMetaData, MOBIBook scanbook)
        {
        }

    }
}
