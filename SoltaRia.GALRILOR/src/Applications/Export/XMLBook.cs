/*
 * Classes shaped for XmlSerializer to write a book export. The root list becomes a Books element
 * holding Book elements. Each string list becomes a wrapper element whose entries are named by the
 * XmlArrayItem on the XMLBook property.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SoltaRia.GALRILOR.Applications.Export
{
    /// <summary>
    /// The books of an XML export, written with XmlSerializer.
    /// </summary>
    [XmlRoot("Books")]
    public class XMLListBooks : List<XMLBook>
    {
    }

    /// <summary>
    /// For example, Genres is written as &lt;Genres&gt;&lt;Genre&gt;…&lt;/Genre&gt;&lt;/Genres&gt;,
    /// with the entry name taken from the property's attribute.
    /// </summary>
    public class XMLGenres : List<string>
    {
    }

    public class XMLTags : List<string>
    {
    }

    public class XMLAuthors : List<string>
    {
    }

    public class XMLBookFiles : List<string>
    {
    }

    /// <summary>
    /// One book of an XML export; every value is held as text, as the export writes it.
    /// </summary>
    [XmlType("Book")]
    public class XMLBook
    {
        /// <summary>
        /// Property names become element names as written, underscores included, so Book_Id writes
        /// &lt;Book_Id&gt;.
        /// </summary>
        public string Book_Id { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        /// <summary>
        /// Null strings and null lists are omitted from the written Book element.
        /// </summary>
        [XmlArrayItem("Author")]
        public XMLAuthors Authors { get; set; }
        [XmlArrayItem("Genre")]
        public XMLGenres Genres { get; set; }
        [XmlArrayItem("Tag")]
        public XMLTags Tags { get; set; }
        public string Publisher { get; set; }
        public string Series { get; set; }
        public string Pages { get; set; }
        public string Language { get; set; }
        public string Isbn_10 { get; set; }
        public string Isbn_13 { get; set; }
        public string ASIN { get; set; }
        public string GoogleID { get; set; }
        public string LCCN { get; set; }
        public string LcCall { get; set; }
        public string Dewey { get; set; }
        public string Paperback { get; set; }
        public string Edition { get; set; }
        public string Length { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string Weight { get; set; }
        public string Price { get; set; }
        /// <summary>
        /// Rating is the only number among the fields and is always written, as 0 when unset.
        /// </summary>
        public int Rating { get; set; }
        public string Date { get; set; }
        public string Date_Add { get; set; }
        public string Description { get; set; }
        public string Toc { get; set; }
        public string Front_cover { get; set; }
        public string Back_cover { get; set; }
        /// <summary>
        /// XmlSerializer writes the thumbnail bytes as base64 text.
        /// </summary>
        public byte[] Thumbs { get; set; }
        public string Web_links { get; set; }
        [XmlArrayItem("File")]
        public XMLBookFiles BookFiles { get; set; }
    }
}
