using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.ViewModels;
using SoltaRia.GALRILOR.Domain;
using SoltaRia.GALRILOR.Resources;

namespace SoltaRia.GALRILOR.Applications
{
    /// <summary>
    /// Thumbnail and cover image work shared by the readers.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// A JPEG thumbnail of the image in the stream, decoded straight to the given height (the
        /// width follows the aspect ratio). The readers' metadata code calls this rather than WPF
        /// itself, so it runs where WPF does not (tests under Mono); there only this call fails.
        /// </summary>
        public static byte[] DecodeThumb(Stream stream, int height)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.DecodePixelHeight = height;
            image.StreamSource = stream;
            // With no caching the image is decoded at once, while the stream is open.
            image.CacheOption = BitmapCacheOption.None;
            image.EndInit();
            return image.ConvertImageToByteArray(ImageFormat.Jpeg);
        }

        /// <summary>
        /// Encodes the image in the given format (JPEG is the one offered).
        /// </summary>
        public static byte[] ConvertImageToByteArray(this BitmapSource image, ImageFormat format)
        {
            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A copy of the image scaled to fit the size, keeping its aspect ratio.
        /// </summary>
        public static Image ResizeImage(Image image, System.Windows.Size size)
        {
            var scale = Math.Min(size.Width / image.Width, size.Height / image.Height);
            var result = new Bitmap(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, 0, 0, result.Width, result.Height);
            }
            return result;
        }

        /// <summary>
        /// Scales the book's thumbnail down to the height (the width follows); a lower one stays
        /// as it is.
        /// </summary>
        public static void ResizeThumb(Book book, int height)
        {
            try
            {
                using (var source = new MemoryStream(book.Thumb))
                using (var image = Image.FromStream(source))
                {
                    if (height <= 0 || image.Height <= height)
                    {
                        return;
                    }
                    using (var thumb = ResizeImage(image, new System.Windows.Size(image.Width, height)))
                    using (var stream = new MemoryStream())
                    {
                        thumb.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                        book.Thumb = stream.ToArray();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Logger.Error(e);
            }
        }

        /// <summary>
        /// Writes the image to the path, as PNG, BMP or GIF when the format names one, else as
        /// JPEG; false when it could not be written.
        /// </summary>
        public static bool SaveImageToDisk(BitmapSource image, string path, string format)
        {
            try
            {
                format = format.ToLowerInvariant();
                BitmapEncoder encoder = format.Contains("png") ? new PngBitmapEncoder()
                    : format.Contains("bmp") ? new BmpBitmapEncoder()
                    : format.Contains("gif") ? new GifBitmapEncoder()
                    : (BitmapEncoder)new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                using (var stream = File.Create(path))
                {
                    encoder.Save(stream);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Downloads the front or back cover of the found book into a temporary file behind a progress window and
        /// points the book at that file, so the cover can be shown and stored from there. A failed download is
        /// reported by the progress window and leaves the book as it was.
        /// </summary>
        public static void DownloadCoverWindow(WebBook webBook, bool front, object owner)
        {
            var address = front ? webBook.LargeImage : webBook.BackImage;
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            var progress = ApplicationController.Container.GetExportedValue<ProgressViewModel>();
            progress.Text = address;
            progress.IsIndeterminate = true;
            progress.IsCancelVisible = false;
            progress.DoWork = () =>
            {
                using (var client = new WebClient())
                {
                    client.DownloadFile(address, file);
                }
            };
            progress.CompleteWork = () =>
            {
                if (File.Exists(file))
                {
                    if (front)
                    {
                        webBook.LargeImage = file;
                    }
                    else
                    {
                        webBook.BackImage = file;
                    }
                }
            };
            progress.ShowDialog(owner);
        }

        /// <summary>
        /// Frees a GDI handle, such as the one Bitmap.GetHbitmap gives.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr handle);
    }
}
