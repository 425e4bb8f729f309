/*
 * Holds shared constants and static paths: remote update and checkout addresses, per-user data
 * files built from the program name, tools beside the executable, and an image file-dialog filter.
 * Static fields initialize top to bottom, so any path using ProgramName or AemdataPath must stay
 * below it.
 */
using System;

namespace SoltaRia.GALRILOR.Applications.Helpers
{
    public static class ApplicationConstants
    {
        public  const string ProgramUpdateUrl = "http://ebooks-vendor.example/files/update/update.json";
        /// <summary>
        /// A composite format string: string.Format fills {0} with a coupon code and {1} with a
        /// product id.
        /// </summary>
        public const string BuyUrl = "https://store.payproglobal.com/checkout?applied-coupons[]={0}&products[1][id]={1}";
        public const string PaidUpdateUrl = "https://store.payproglobal.com/checkout?products[1][id]=34365";
        public const string BuyNowUrl = "http://ebooks-vendor.example/download";

        /// <summary>
        /// Recomputed on every read as the name, a space, then the controller's AVersion.
        /// </summary>
        public static string FullProgramName => string.Format("{0} {1}", ProgramName, Controllers.ApplicationController.AVersion);

        public static string ProgramName = "Alfa eBooks Manager";
        /// <summary>
        /// Resolves under the current user's roaming application-data folder.
        /// </summary>
        public static string AemdataPath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Alfa.NetSoft", ProgramName);
        public static string AemwebserverPath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Alfa.NetSoft", ProgramName, "WebServer");
        public static string LogPath = System.IO.Path.Combine(AemdataPath, "galrilor.log");
        public static string LicensePath = System.IO.Path.Combine(AemdataPath, "galrilor.license");
        /// <summary>
        /// Resolved against the application's base directory, not the data folder.
        /// </summary>
        public static string KindleGenPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "kindlegen.exe");
        public static string OPDSCatalogsPath = System.IO.Path.Combine(AemdataPath, "opds.xml");
        public static string AlfaReaderPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlfaReaderInternal.exe");
        /// <summary>
        /// Pipe-separated description and pattern pairs, as file dialog Filter properties expect;
        /// semicolons separate patterns within one pair.
        /// </summary>
        public const string ImageFilter = "JPG-JPEG(*.jpg;*.jpeg)|*.jpg;*.jpeg|BMP - Windows Bitmap(*.bmp)|*.bmp|PNG - Portable Network Graphics(*.png)|*.png|TIF-TIFF(*.tif)|*.tif|GIF - CompuServe GIF(*.gif)|*.gif";
    }
}
