/*
 * Pulls an ISBN and a picture out of a CHM archive by walking its stored entries through
 * ITStorageWrapper. ExtractISBN feeds the text of matching entries to TXTService. ExtractThumb and
 * ExtractCover both rely on GetByteThumb, which picks one entry, and BytefromFileObject, which
 * reads that entry's raw bytes. Thumb receives those bytes as they are, while the cover is decoded
 * and saved to a temp file. Most failures leave the book's field unset instead of throwing.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using RelatedObjects.Storage;
using SoltaRia.GALRILOR.Resources;
using SoltaRia.GALRILOR.Logging;
using RelatedObjects.Storage.IBaseStorageWrapper.FileObjects;

namespace SoltaRia.GALRILOR.Applications.FileTypes
{
public class CHMService
{
        public static void ExtractISBN(CHMBook scanbook, bool IsDeepScan)
        {
            try
            {
                ITStorageWrapper storageWrapper = new ITStorageWrapper(scanbook.FullPath);
                var extensions = new[] { ".hhc", "toc.hhc" };
                // Deep scan swaps the index-file suffixes for .hhk and any .html page, so far more
                // entries get read. Either way, exactly two suffixes are tested against each
                // lowercased name.
                if (IsDeepScan)
                    extensions = new[] { ".hhk", ".html" };
                foreach (var o in storageWrapper.foCollection)
                {
                    if (o.CanRead)
                    {
                        if (o.FileName.ToLower().EndsWith(extensions[0]) ||
                            o.FileName.ToLower().EndsWith(extensions[1]))
                        {
                            var text = o.ReadFromFile();
                            // TXTService is called once for each matching entry, in collection
                            // order.
                            TXTService.ExtractISBN( text, scanbook );
                        }
                    }
                }
            }
            catch (Exception)
            {}
        }
        public static void ExtractThumb(CHMBook scanbook)
        {
            scanbook.Thumb = GetByteThumb(scanbook.FullPath);
        }
        public static void ExtractCover(CHMBook scanbook)
        {
            var ImageBytes = GetByteThumb(scanbook.FullPath);
            // A null here means no entry matched or the read failed, and the cover is then left as
            // it was.
            if (ImageBytes != null)
            {
                var tempLargeFile = Path.GetTempFileName();
                try
                {
                    using (var mstream = new MemoryStream(ImageBytes))
                    {
                        mstream.Position = 0;
                        using (var img = System.Drawing.Image.FromStream(mstream))
                        {
                            img.Save(tempLargeFile);
                        }
                        if (File.Exists(tempLargeFile))
                        {
                            // LargeImage gets the temp path only after the decoded image has been
                            // saved to it. A decode or save failure is logged and the property
                            // keeps its old value.
                            scanbook.LargeImage = tempLargeFile;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Logger.Error(ex);
                }
            }
        }
        static byte[] GetByteThumb(string filepath)
        {
            /**
             *  Some Thumbs Images names  "cover"  "thumb" 
            * some image formats : png,svg,bmp , jpeg.
 
            */
            byte[] thumb = null;
            try
            {
                ITStorageWrapper storageWrapper = new ITStorageWrapper(filepath);
                //search for About.html files
                foreach (var o in storageWrapper.foCollection)
                {
                    if (o.CanRead)
                    {
                        var lower = o.FileName.ToLower();
                        if (lower.Contains("About.html".ToLower()))
                        {
                            thumb = BytefromFileObject(o);
                            break;
                        }
                    }
                }
                const string patternThumb = @"thumb(?!.*thumb)(.jpg|.png|.svg|.bmp|.gif|.jpeg)";
                const string patternCover = @".*cover+.*(.jpg|.png|.svg|.bmp|.gif|.jpeg)";
                const string patternAbout = @"about+.*(.png|.gif|.jpeg)";
                const string patternThumbcoll = @"thumbcoll(?!.*thumb)(.jpg|.png|.svg|.bmp|.gif|.jpeg)";
                // The pattern pass runs only when no About.html entry was read. Each entry is
                // tried against all four patterns in turn before moving on, so the first entry in
                // collection order that matches any pattern wins. For example, images/thumb.png
                // matches the thumb pattern because an image suffix directly follows the last
                // thumb.
                if (thumb == null)
                {
                    foreach (var o in storageWrapper.foCollection)
                    {
                        var lower = o.FileName.ToLower();
                        var rgx = new Regex(patternThumb);
                        if (rgx.IsMatch(lower))
                        {
                            thumb = BytefromFileObject(o);
                            break;
                        }
                        var rgxcover = new Regex(patternCover);
                        if (rgxcover.IsMatch(lower))
                        {
                            thumb = BytefromFileObject(o);
                            break;
                        }
                        var rgxabout = new Regex(patternAbout);
                        if (rgxabout.IsMatch(lower))
                        {
                            thumb = BytefromFileObject(o);
                            break;
                        }
                        var rgxThumbColl = new Regex(patternThumbcoll);
                        if (rgxThumbColl.IsMatch(lower))
                        {
                            thumb = BytefromFileObject(o);
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // This is null when the archive could not be opened, nothing matched, or the chosen
            // entry could not be read.
            return thumb;
        }
        static byte[] BytefromFileObject(FileObject fileObject)
        {
            byte[] thumb = null;
            try
            {
                thumb = new byte[fileObject.Length];
                fileObject.Read(thumb, 0, (int)fileObject.Length);
            }
            catch (Exception ex)
            {
                // A failed read gives no image rather than a zero-filled buffer.
                Log.Logger.Error(ex);
                thumb = null;
            }
            return thumb;
        }
}
}
