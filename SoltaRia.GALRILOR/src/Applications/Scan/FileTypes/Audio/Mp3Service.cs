/*
 * Reads an audio file's tags with TagLib and copies them onto an Mp3Book. The settings overload
 * only translates the user's switches into the flag overload, which does all the work. Text fields
 * are copied on every call, and the first embedded picture is decoded only when a cover or thumb
 * is requested. Cover and thumb share one memory stream over the picture bytes, rewound before
 * each use.
 */
using System;
using System.Data.Entity;
using System.IO;
using System.Windows;
using System.Windows.Media;
using SoltaRia.GALRILOR.Domain.UnitOfWork;
using SoltaRia.GALRILOR.Resources;
using SoltaRia.GALRILOR.Applications.Scan.GUI;
using SoltaRia.GALRILOR.Applications.Services;
using ImageFormat = SoltaRia.GALRILOR.Resources.ImageFormat;

namespace SoltaRia.GALRILOR.Applications.Scan.FileTypes.Audio
{
    public class Mp3Service
    {
        public static void ExtractMetaData(IUserSettingsService settingsService,
            Mp3Book scanbook)
        {
            // Only these four switches and the thumb height are taken from the settings, and the
            // argument order matches the flag overload's parameters.
            ExtractMetaData(settingsService.ExtractISBNFileContent,
                          settingsService.ExtractThumb,
                          settingsService.ExtractCover,
                          settingsService.ExtractMetaData,
                          scanbook, 
                          settingsService.ThumbHeight);
        }
        public static void ExtractMetaData(bool extractISBNFileContent,
            bool extractThumb,
            bool extractCover,
            bool extractMetaData,
            Mp3Book scanbook,
            int thumbHeight)
        {
            try
            {
                // TagLib picks its reader from the file name. An unsupported or unreadable file
                // throws and drops to the outer catch before any field is set.
                var file = TagLib.File.Create(scanbook.FullPath);

                ////BOOK
                scanbook.Title = file.Tag.Title;

                //// can have one or more performers; can also be left off if the author's not given

                var performers = file.Tag.Performers ;
                // The tag's performers and genres replace those of an earlier call on the book.
                scanbook.Authors.Clear();
                if (performers != null)
                {
                    foreach (var performer in performers)
                    {
                        var name = performer.Trim();
                        if (!string.IsNullOrEmpty(name))
                        {
                            scanbook.Authors.Add(new AmazonHelper.BaseAuthorInfo(name));
                        }
                    }
                }
                // Year is zero when the tag has none, so this check skips missing years. For 1999
                // the date becomes 1 January 1999 and is stored as text in the current culture's
                // format.
                if (file.Tag.Year > 1000)
                {
                    var newdate = new DateTime((int)file.Tag.Year, 1, 1);
                    scanbook.PublicationDate = newdate.ToString();
                }

                //// can have one or more genres
                scanbook.Genres.Clear();
                foreach (var genre in file.Tag.Genres)
                   scanbook.Genres.Add(genre);
                scanbook.Description  = file.Tag.Comment;
                if (extractCover || extractThumb)
                {
                    // Only the first picture is used, whatever its type.
                    if (file.Tag.Pictures != null && file.Tag.Pictures.Length > 0 && file.Tag.Pictures[0].Data != null)
                    {
                        var coverBytes = file.Tag.Pictures[0].Data.Data;
                        if (coverBytes != null)
                        {
                            using (var mstream = new System.IO.MemoryStream(coverBytes))
                            {
                                if (extractCover)
                                {
                                    try
                                    {
                                        mstream.Position = 0;
                                        // The temp path is created before decoding, and LargeImage
                                        // is set only after the image has been saved to it.
                                        var tempLargeFile = Path.GetTempFileName();
                                        using (var image = System.Drawing.Image.FromStream(mstream))
                                        {
                                            image.Save(tempLargeFile);
                                        }
                                        if (File.Exists(tempLargeFile))
                                        {
                                            scanbook.LargeImage = tempLargeFile;
                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                        Log.Logger.Error(ex);
                                    }
                                }
                                if (extractThumb)
                                {
                                    try
                                    {
                                        // Rewinding is needed because the cover branch may already
                                        // have read the stream to its end.
                                        mstream.Position = 0;
                                        // The WPF decoding sits in a local function, so the rest of the reader runs where WPF is missing.
                                        void DecodeThumb()
                                        {
                                        var bmpImage = new System.Windows.Media.Imaging.BitmapImage();
                                        bmpImage.BeginInit();
                                        // Setting only the height makes the decoder scale the
                                        // width in proportion. For example, a 600x900 picture with
                                        // a height of 150 decodes to 100x150.
                                        bmpImage.DecodePixelHeight = thumbHeight;
                                        bmpImage.StreamSource = mstream;
                                        // With no caching, the bitmap reads from mstream on
                                        // demand, so it is converted here while the using block
                                        // still keeps the stream open.
                                        bmpImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.None;
                                        bmpImage.EndInit();
                                        scanbook.Thumb = ImageHelper.ConvertImageToByteArray(bmpImage, ImageFormat.Jpeg);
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
            }
            catch (Exception ex)
            {
                // Any failure in the steps above ends the call here without logging, and fields
                // already assigned keep their new values.
                var s = ex.Message;
            }
        }

    }
}
