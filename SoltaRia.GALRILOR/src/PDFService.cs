/*
 * Reads PDF books in three ways: native rendering through NativeMethods for thumbnails and page
 * bitmaps, an external text tool whose output file feeds the ISBN search, and an external info
 * tool whose standard output is parsed into title, ISBN, author, page count and publisher. Both
 * native paths open a context, stream, document and page in that order, free them in reverse, and
 * share the private RenderPage, which copies the native pixmap into a managed Bitmap. The
 * thumbnail size is read from user settings once, on first use of the class. Failures are logged
 * or printed and leave null, empty text or the book unchanged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Runtime.ExceptionServices;
using System.Drawing.Imaging;
using System.Drawing;
using SoltaRia.GALRILOR.Applications;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Scan.FileTypes.PDF;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Services;

namespace SoltaRia.GALRILOR
{
    public static class PDFService
    {
        /// <summary>
        /// Thumbnail edge length in pixels, read once in the static constructor, so later changes
        /// to the setting are not seen by this class.
        /// </summary>
        static readonly int Height;
        static PDFService()
        {
            Height = ApplicationController.Container.GetExport<IUserSettingsService>().Value.ThumbHeight;
        }
        public static void ExtractISBN(SoltaRia.GALRILOR.Applications.FileTypes.PDFBook scanbook)
        {
            try
            {
                string text = string.Empty;
                // Without the text tool the text stays empty and TXTService is still called, with
                // nothing to search.
                if (File.Exists(Constants.APDF_PATH))
                {
                    text = ApdftoText(scanbook.FullPath);
                }
                TXTService.ExtractISBN(text, scanbook);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(string.Format("Failed to extract ISBN {0} {1}", scanbook.FullPath, ex));
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public static void ExtractThumb(SoltaRia.GALRILOR.Applications.FileTypes.PDFBook scanbook)
        {
            IntPtr context = IntPtr.Zero, stream = IntPtr.Zero, document = IntPtr.Zero, page = IntPtr.Zero;
            try
            {

                // Cache limit of 256 << 20 bytes, that is 268,435,456 bytes or 256 MiB, the same
                // as in the public RenderPage.
                context = NativeMethods.NewContext(IntPtr.Zero, IntPtr.Zero, 256 << 20);
                stream = NativeMethods.OpenFile(context, scanbook.FullPath);
                document = NativeMethods.OpenDocumentStream(context, scanbook.Extension, stream);
                // Page index 0 is the first page, so the thumbnail shows the first page.
                page = NativeMethods.LoadPage(document, 0);
                SoltaRia.GALRILOR.Applications.Scan.FileTypes.PDF.Rectangle pageBound = NativeMethods.BoundPage(document, page);
                // The bitmap holds its own copy of the pixels, so it stays valid after finally
                // frees the native page and document.
                using (Bitmap bitmap = RenderPage(context, document, page, pageBound))
                {
                    // Both dimensions get Height, so the box is square, e.g. 200 by 200 for a
                    // ThumbHeight of 200.
                    using (System.Drawing.Image thumb =
                        ImageHelper.ResizeImage(bitmap, new System.Windows.Size(Height, Height)))
                    if (thumb != null)
                    {
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            thumb.Save(memoryStream, ImageFormat.Jpeg);
                            // Thumb holds the encoded JPEG bytes, not an image object.
                            scanbook.Thumb = memoryStream.ToArray();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(string.Format("Failed to extract Thumb {0} {1}", scanbook.FullPath, ex));
            }
            finally
            {
                // Frees in the reverse order of opening: page, document, stream, context, whatever
                // was opened before a failure.
                if (page != IntPtr.Zero) NativeMethods.FreePage(document, page);
                if (document != IntPtr.Zero) NativeMethods.CloseDocument(document);
                if (stream != IntPtr.Zero) NativeMethods.CloseStream(stream);
                if (context != IntPtr.Zero) NativeMethods.FreeContext(context);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        private unsafe static Bitmap RenderPage(IntPtr context, IntPtr document, IntPtr page, SoltaRia.GALRILOR.Applications.Scan.FileTypes.PDF.Rectangle pageBound)
        {
            IntPtr pixmap = IntPtr.Zero;
            IntPtr device = IntPtr.Zero;
            Bitmap bitmap = null;
            try
            {

                // A and D are the scale factors of the transform; setting both to 1 renders one
                // page unit per pixel.
                Matrix ctm = new Matrix();
                // The casts truncate fractional bounds, e.g. Right 612.5 and Left 0 give a width
                // of 612.
                int width = (int)(pageBound.Right - pageBound.Left);
                int height = (int)(pageBound.Bottom - pageBound.Top);
                ctm.A = 1;
                ctm.D = 1;
                pixmap = NativeMethods.NewPixmap(context, NativeMethods.FindDeviceColorSpace(context, "DeviceBGR"), width, height);
                // Every sample byte becomes 0xff, so areas the page does not paint stay white.
                NativeMethods.ClearPixmap(context, pixmap, 0xff);
                device = NativeMethods.NewDrawDevice(context, pixmap);
                NativeMethods.RunPage(document, page, device, ctm, IntPtr.Zero);
                // The device is freed right after drawing and its handle zeroed, so the cleanup
                // after the catches cannot free it twice; the pixmap handle is treated the same
                // way.
                NativeMethods.FreeDevice(device);
                device = IntPtr.Zero;

                //Only device independent bitmaps (DIBs) ---> BGR
                bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                // Format24bppRgb keeps each pixel in memory as B, G, R, the same order as the
                // DeviceBGR samples, so bytes copy across unchanged.
                BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height),
                    ImageLockMode.ReadWrite, bitmap.PixelFormat);

                byte* colors = (byte*)(void*)NativeMethods.GetSamples(context, pixmap);
                byte* scan0 = (byte*)(void*)data.Scan0;

                // Destination rows advance by Stride, which GDI+ rounds up to a multiple of 4
                // bytes, while source rows are packed at width * 4; e.g. width 611 gives 1833
                // bytes of pixels but a stride of 1836.
                for (int y = 0; y < height; ++y)
                {
                    byte* scanLine = scan0;
                    byte* colorLine = colors;
                    for (int x = 0; x < width; ++x)
                    {
                        // Copies 3 of the 4 source bytes: both hold B, G, R in that order.
                        scanLine[0] = colorLine[0]; //B
                        scanLine[1] = colorLine[1]; //G
                        scanLine[2] = colorLine[2]; //R
                        scanLine += 3;
                        // The fourth source byte of each pixel is skipped.
                        colorLine += 4;
                    }
                    scan0 += data.Stride;
                    colors += width * 4;
                }
                // The pixmap is dropped only after the copy, since the samples pointer points into
                // it.
                NativeMethods.DropPixmap(context, pixmap);
                pixmap = IntPtr.Zero;
                // The bits must be unlocked before the bitmap is handed to a caller.
                bitmap.UnlockBits(data);
                return bitmap;
            }
            catch (AccessViolationException accessViolationException)
            {
                // With HandleProcessCorruptedStateExceptions an access violation from native code
                // reaches this catch; it goes to the console, not to the log.
                Console.WriteLine(accessViolationException);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            // Either catch leads here, so callers get null and must check for it; what was made
            // before the failure is freed.
            if (device != IntPtr.Zero) NativeMethods.FreeDevice(device);
            if (pixmap != IntPtr.Zero) NativeMethods.DropPixmap(context, pixmap);
            bitmap?.Dispose();
            return null;
        }

        public static void ExtractMetaData(SoltaRia.GALRILOR.Applications.FileTypes.PDFBook pdfbook)
        {
            ApdfExtractMetaData(pdfbook);
        }

        /// <summary>
        /// Render Pdf page to an instance of Bitmap class
        /// </summary>
        /// <param name="file">Pdf file name</param>
        /// <param name="pagenumber">>Page number. First page is 0.</param>
        /// <param name="dpi">Not used</param>
        /// <returns>An instance of Bitmap class that stores the rendered pdf page or null if an error ocurs</returns>
        [HandleProcessCorruptedStateExceptions]
        public static Bitmap RenderPage(string file, int pagenumber, int dpi)
        {
            IntPtr ctx = IntPtr.Zero, stm = IntPtr.Zero, doc = IntPtr.Zero, page = IntPtr.Zero;
            try
            {
                //Context initialisation. Set cache size to 256Mb
                ctx = NativeMethods.NewContext(IntPtr.Zero, IntPtr.Zero, 256 << 20);

                //Open the file stream.
                stm = NativeMethods.OpenFile(ctx, file);

                //Open the document.
                doc = NativeMethods.OpenDocumentStream(ctx, Path.GetExtension(file), stm);

                //Load the page.
                page = NativeMethods.LoadPage(doc, pagenumber);

                //Get the size of the page.
                SoltaRia.GALRILOR.Applications.Scan.FileTypes.PDF.Rectangle pageBounds = NativeMethods.BoundPage(doc, page);

                //Render the page.
                return RenderPage(ctx, doc, page, pageBounds);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(string.Format("Failed to render page {0} {1}", file, ex));
            }
            finally
            {
                //Cleanup, also after a failure.
                if (page != IntPtr.Zero) NativeMethods.FreePage(doc, page);
                if (doc != IntPtr.Zero) NativeMethods.CloseDocument(doc);
                if (stm != IntPtr.Zero) NativeMethods.CloseStream(stm);
                if (ctx != IntPtr.Zero) NativeMethods.FreeContext(ctx);
            }
            // Reached only after a logged exception; a successful render returns from inside try,
            // and finally still frees the native objects first.
            return null;
        }

        public static string ApdftoText(string filename)
        {
            // With full text search off the tool gets "/L10" as its first argument; with it on the
            // token is empty and the argument string starts with a space.
            var token = ApplicationController.Container.GetExport<IUserSettingsService>().Value.IsFullTextSearch ? string.Empty : string.Format("/L{0}", 10);
            string output = string.Empty;
            // A GUID name gives each call its own output file, even when calls overlap.
            string tempfile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            //create a process to retrieve the output

            ProcessStartInfo psi = new ProcessStartInfo();
            var apdfpath = Constants.APDF_PATH;
            // Returns empty text when the tool is missing, before any process or temp file exists.
            if (!File.Exists(apdfpath))
            {
                return string.Empty;
            }
            psi.FileName = apdfpath;
            // Example: /L10 "a.pdf" "<temp>\<guid>.txt"; the quotes keep paths with spaces as one
            // argument each.
            psi.Arguments = string.Format("{0} \"{1}\" \"{2}\"", token, filename, tempfile);
            psi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.ErrorDialog = true;
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            try
            {
                using (var proc = Process.Start(psi))
                if (proc != null)
                {
                    // Polls every millisecond until the tool exits, so the output file is complete
                    // before it is read.
                    while (!proc.HasExited)
                    {
                        Thread.Sleep(1);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Logger.Error(string.Format("Failed to run the text tool on {0} {1}", filename, exception));
            }

            #region Parser
            try
            {
                // The file is absent when the tool failed or never started, and output then stays
                // empty; File.Delete does not throw for a missing file.
                if (File.Exists(tempfile))
                {
                    using (TextReader rdr = new StreamReader(tempfile))
                    {
                        output = rdr.ReadToEnd();
                    }
                }
                File.Delete(tempfile);
            }
            catch (Exception exception)
            {
                var s = exception.Message;
            }
            #endregion

            // Returns the whole text file, or empty text when the tool, the file or the read
            // failed.
            return output;
        }

        public static void ApdfExtractMetaData(SoltaRia.GALRILOR.Applications.FileTypes.PDFBook pdfbook)
        {
            //create a process to retrieve the output
            ProcessStartInfo psi = new ProcessStartInfo();
            var apdfinfopath = Constants.APDFINFO_PATH;
            if (!File.Exists(apdfinfopath))
            {
                return;
            }
            psi.FileName = apdfinfopath;
            // Only the quoted book path is passed; the tool writes its report to standard output.
            psi.Arguments = string.Format("\"{0}\"", pdfbook.FullPath);
            psi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.ErrorDialog = false;
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;

            try
            {

                using (Process p = Process.Start(psi))
                {
                    using (StreamReader reader = p.StandardOutput)
                    {
                        // Standard output is read to its end before waiting for exit, so the tool
                        // cannot stall on a full output pipe.
                        string output = reader.ReadToEnd();
                        #region Title
                        // Labels must match with their exact padding; the capture runs to the end
                        // of the line, including a trailing carriage return, which Trim removes.
                        var title = ParseInfo(output, @"Title:          (.*)");
                        if (!string.IsNullOrEmpty(title))
                        {
                            pdfbook.Title = title.Trim();
                        }
                        #endregion
                        #region ISBN
                        var subject = ParseInfo(output, @"Subject:        (.*)");
                        // The Contains check runs on this thread, while the Add goes through
                        // DispatchService.Dispatch.
                        var isbn = ISBN.GetISBNfromFileName(subject);
                        if (!string.IsNullOrEmpty(isbn) && !pdfbook.ListISBN13.Contains(isbn))
                        {
                            DispatchService.Dispatch(() => pdfbook.ListISBN13.Add(isbn));
                        }
                        #endregion
                        #region Author
                        // The info's author replaces the one of an earlier call on the book.
                        var author = ParseInfo(output, @"Author:         (.*)");
                        if (!string.IsNullOrEmpty(author))
                        {
                            pdfbook.Authors.Clear();
                            pdfbook.Authors.Add(new BaseAuthorInfo(author.Trim()));
                        }
                        #endregion
                        #region Pages
                        // Example: "Pages:          212" yields "212", stored as a string.
                        var pages = ParseInfo(output, @"Pages:          (.*)");
                        if (!string.IsNullOrEmpty(pages))
                        {
                            pdfbook.NumberOfPages = pages.Trim();
                        }
                        #endregion
                        #region Publisher
                        // The Producer field is what fills Publisher.
                        var publisher = ParseInfo(output, @"Producer:       (.*)");
                        if (!string.IsNullOrEmpty(publisher))
                        {
                            pdfbook.Publisher = publisher.Trim();
                        }
                        #endregion

                    }
                    if (p != null)
                    {
                        while (!p.HasExited)
                        {
                            Thread.Sleep(1);
                        }
                    }
                }


            }
            catch (Exception exception)
            {
                Log.Logger.Error(string.Format("Failed to parse ApdfExtractMetaData {0} {1}", pdfbook.FullPath, exception));
            }
        }

        /// <summary>
        /// Returns the first capture group of the first match, or empty text when the pattern does
        /// not match.
        /// </summary>
        private static string ParseInfo(string text, string regex)
        {
            string result = string.Empty;
            Regex reg = new Regex(regex);
            Match match = reg.Match(text);
            // Groups.Count includes group 0, so it is never 0 on a match; each caller's pattern
            // has one group, so Groups[1] exists.
            if (match.Success && match.Groups.Count > 0)
            {
                result = match.Groups[1].Value;
            }
            return result;
        }
    }
}
