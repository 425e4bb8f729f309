/*
 * Two plain data holders: StringT carries one settable Name, and ProgressArgs bundles a progress
 * number with main and secondary text, filled by its constructor but still settable afterward.
 */
using System;

namespace SoltaRia.GALRILOR.Applications.ViewModels.Import
{
 
    public class StringT
    {
     
        public String Name { get; set; }
        public StringT()
        {
            
        }
    }
    public class ProgressArgs
    {
        /// <summary>
        /// Arguments are stored without checks, so progress can be any int, including negative, and
        /// either text may be null.
        /// </summary>
        public ProgressArgs(int progress, String text, String subtext)
        {
            Progress = progress;
            Text = text;
            SubText = subtext;
        }
        public Int32 Progress { get; set; }
        public String Text { get; set; }
        public String SubText { get; set; }
        
    }
}
