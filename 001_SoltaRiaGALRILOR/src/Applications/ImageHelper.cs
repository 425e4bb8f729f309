using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Media.Imaging;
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
    }
}
