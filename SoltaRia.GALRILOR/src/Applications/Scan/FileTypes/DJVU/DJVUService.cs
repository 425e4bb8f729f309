/*
 * Turns DjVu pages into images by running an external command-line renderer and converting its BMP
 * output with System.Drawing. RenderPage produces a JPEG temp file that the caller owns.
 * ExtractThumb shrinks that file into a byte array and deletes it, while DJVUBook keeps it as the
 * cover. The thumb size is read from the settings service once, when the class is first used.
 */
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using SoltaRia.GALRILOR.Resources;
using SoltaRia.GALRILOR.Applications.Scan.FileTypes;
using SoltaRia.GALRILOR.Applications.Services;
using Path = System.IO.Path;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace SoltaRia.GALRILOR.Applications.Scan.FileTypes.DJVU
{
public class DJVUService
{
        /// <summary>
        /// Read once in the static constructor, so a later change to the thumb height setting is
        /// not seen while the process runs.
        /// </summary>
        private static readonly int Height;
        static DJVUService()
        {
            Height = Controllers.ApplicationController.Container.GetExport<IUserSettingsService>().Value.ThumbHeight;
        }
        public static void ExtractThumb(DJVUBook scanbook)
        {
            try
            {
                // Page 0 here becomes -page=1 for the tool, since RenderPage adds one: the thumb is
                // the first page, as the cover is.
                string image = RenderPage(scanbook.FullPath, 0);
                if (string.IsNullOrEmpty(image) || !File.Exists(image)) return;
                using (var srcImage = System.Drawing.Image.FromFile(image))
                {
                    // The rendered page is passed to ResizeImage with a square box of the
                    // configured thumb height on each side, then encoded as JPEG in memory for
                    // Thumb.
                    using (var objImage = ImageHelper.ResizeImage(srcImage, new System.Windows.Size(Height, Height)))
                    {
                        using (var mstream = new MemoryStream())
                        {
                            objImage.Save(mstream, ImageFormat.Jpeg);
                            scanbook.Thumb = mstream.ToArray();
                        }
                    }
                }
                // This runs after the using blocks have released the image, which System.Drawing
                // keeps locked while it is open.
                File.Delete(image);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(string.Format("Thumb Extraction for {0} with Error Messages {1}", scanbook.FullPath, ex));
            }
        }
        public static string RenderPage(string filename, int page)
        {
            var psi = new ProcessStartInfo();
            string ddjvuPath = Constants.ADJVU_PATH;
            // Without the renderer executable, the call returns an empty string at once, which
            // both callers treat as no image.
            if (!File.Exists(ddjvuPath))
                return string.Empty;
            string tempFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bmp");
            psi.FileName = ddjvuPath;
            // For page 2, the tool gets -page=3 followed by the quoted input and output paths.
            psi.Arguments = string.Format("-page={0} \"{1}\" \"{2}\"", page + 1, filename, tempFileName);
            psi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.ErrorDialog = true;
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            try
            {
                using (var djvuprocess = Process.Start(psi))
                if (djvuprocess != null)
                {
                    // Polling every millisecond blocks the caller until the renderer exits. A
                    // failed start is caught below and leaves no BMP.
                    while (!djvuprocess.HasExited)
                    {
                        Thread.Sleep(1);
                    }
                }
            }
            catch (Exception ex)
            {
                var dd = ex.Message;
            }
            try
            {
                if (File.Exists(tempFileName))
                {
                    var jpegFileName = Path.GetTempFileName();
                    int nHeight = 1000;
                    using (var img = System.Drawing.Image.FromFile(tempFileName))
                    {
                        // Pages taller than 1000 pixels, such as a 1400-pixel page, go through
                        // ResizeImage with a 1000 by 1000 box. Shorter pages are saved as JPEG
                        // unchanged.
                        if (img.Height > nHeight)
                        {
                            using (var objImage = ImageHelper.ResizeImage(img, new System.Windows.Size(nHeight, nHeight)))
                            {
                                objImage.Save(jpegFileName, ImageFormat.Jpeg);
                            }
                        }
                        else
                        {
                            img.Save(jpegFileName, ImageFormat.Jpeg);
                        }
                    }
                    try
                    {
                        // The BMP is deleted after the image is disposed, and a failed delete
                        // still returns the JPEG.
                        File.Delete(tempFileName);
                    }
                    catch (Exception ex)
                    {
                        var dd = ex.Message;
                    }
                    return jpegFileName;
                }
            }
            catch (Exception Ex)
            {
                var dd = Ex.Message;
            }
            return string.Empty;
        }
}
}
