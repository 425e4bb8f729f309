/*
 * Sends each extraction request for an LRF book to LRFService.ExtractMetaData, passing the book
 * itself and the configured thumbnail height, and reports every extraction kind as supported. Each
 * flag-based call sets exactly one of four boolean flags, and the position of that flag selects
 * the part to extract. ISBN, metadata and full-data extraction then continue into the ScanBook
 * base implementation.
 */
using System;
using SoltaRia.GALRILOR.Applications.MetaData;
using SoltaRia.GALRILOR.Resources;
using SoltaRia.GALRILOR.Domains.Primitives;
namespace SoltaRia.GALRILOR.Applications.FileTypes
{
    public class LRFBook : ScanBook
    {
        public LRFBook(object view, string file, long size)
            : base(view, file, size)
        {
        }
        
        public override void ExtractThumbMethod()
        {
           // Only the second flag is set, which selects thumbnail extraction.
           LRFService.ExtractMetaData(false, true, false,false, this,SettingService.ThumbHeight);
        }
        public override bool CanExtractThumb()
        {           
                return true;
        }
        public override void ExtractISBNFileContentMethod()
        {

            // Only the first flag is set, which selects ISBN content.
            LRFService.ExtractMetaData(true, false, false, false, this,SettingService.ThumbHeight);
            // The base ISBN step runs only after the LRF pass returns.
            base.ExtractISBNFileContentMethod();
        }

        public override bool CanExtractISBNFileContent()
        {
            return true;
        }




        public override void ExtractCoverMethod(int pagenumber)
        {

            // Only the third flag is set, which selects the cover.
            LRFService.ExtractMetaData(false, false, true, false, this,SettingService.ThumbHeight);
        }
      
        public override void ExtractMetaDataMethod()
        {

            // Only the fourth flag is set, which selects the metadata pass, before the base
            // metadata step runs.
            LRFService.ExtractMetaData(false, false, false,true, this, SettingService.ThumbHeight);
            base.ExtractMetaDataMethod();
        }
        public override bool CanExtractMetaData()
        {
        return true;
        
    
            
        }
       
        public override void ExtractDataMethod()
        {
            // Uses the overload that takes the whole SettingService instead of flags, before the
            // base data step.
            LRFService.ExtractMetaData(SettingService, this);
            base.ExtractDataMethod();
        }

        public override bool CanExtractData()
        {
           return true;
        }
        public override System.Uri DefaultImage
        {
            get
            {
                // The relative URI is built from a constant, so each read returns a new instance.
                return new Uri(Constants.CONVERT_32_LOGO_URI, UriKind.Relative);
            }
        }
    }
}
