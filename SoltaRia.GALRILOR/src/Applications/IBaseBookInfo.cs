/*
 * Book details that BookConverter reads. Most values are strings, even counts and sizes such as
 * NumberOfPages, Weight and Height, and Thumb holds raw image bytes. Authors, Genres and Tags are
 * lists.
 */
using System.Collections.Generic;

namespace SoltaRia.GALRILOR.Applications
{
    /// <summary>
    /// Book details found in a file, on the web or in an import, as BookConverter reads them.
    /// </summary>
    public interface IBaseBookInfo
    {
        string Title { get; }
        string ISBN10 { get; }
        string Publisher { get; }
        string Series { get; }
        string NumberOfPages { get; }
        string Rating { get; }
        string Description { get; }
        string TOC { get; }
        string Edition { get; }
        string DetailUrl { get; }
        string Length { get; }
        string Height { get; }
        string Width { get; }
        string LargeImage { get; }
        string BackImage { get; }
        byte[] Thumb { get; }
        /// <summary>
        /// Binding through Weight also have setters, so these five can be replaced after the
        /// details are found.
        /// </summary>
        string Binding { get; set; }
        string FormatedPrice { get; set; }
        string Language { get; set; }
        string PublicationDate { get; set; }
        string Weight { get; set; }
        List<AmazonHelper.BaseAuthorInfo> Authors { get; }
        List<string> Genres { get; }
        List<string> Tags { get; }
    }
}
