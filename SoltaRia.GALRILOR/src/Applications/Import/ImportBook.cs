/*
 * Holds the fields of one book read from another catalogue, together with File, the path of that
 * book's file. Every value except Thumb, which holds image bytes, is kept as the text that was
 * read, numbers and dates included.
 */
using System.Collections.Generic;

namespace SoltaRia.GALRILOR.Applications.Import
{
    /// <summary>
    /// A book read from another catalogue, with the path of its file.
    /// </summary>
    public class ImportBook : IBaseBookInfo
    {
        public string File { get; set; }
        public string Title { get; set; }
        public string ISBN10 { get; set; }
        public string Publisher { get; set; }
        public string Series { get; set; }
        public string NumberOfPages { get; set; }
        public string Rating { get; set; }
        public string Description { get; set; }
        public string TOC { get; set; }
        public string Edition { get; set; }
        public string DetailUrl { get; set; }
        public string Length { get; set; }
        public string Height { get; set; }
        public string Width { get; set; }
        public string LargeImage { get; set; }
        public string BackImage { get; set; }
        public byte[] Thumb { get; set; }
        public string Binding { get; set; }
        public string FormatedPrice { get; set; }
        public string Language { get; set; }
        public string PublicationDate { get; set; }
        public string Weight { get; set; }
        /// <summary>
        /// The three lists are created with the object and have no setter, so readers fill them
        /// with Add and they are never null.
        /// </summary>
        public List<AmazonHelper.BaseAuthorInfo> Authors { get; } = new List<AmazonHelper.BaseAuthorInfo>();
        public List<string> Genres { get; } = new List<string>();
        public List<string> Tags { get; } = new List<string>();
    }
}
