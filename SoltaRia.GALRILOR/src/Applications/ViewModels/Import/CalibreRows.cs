namespace SoltaRia.GALRILOR.Applications.ViewModels.Import
{
    // Rows of the Calibre tables read by ImportCalibreProvider; SQLite-net fills the members from the columns of the
    // same lowercase names.

    // ReSharper disable InconsistentNaming
    public class identifiers
    {
        public string type { get; set; }
        public string val { get; set; }
    }

    public class data
    {
        public string name { get; set; }
        public string format { get; set; }
        public long uncompressed_size { get; set; }
    }
    // ReSharper restore InconsistentNaming
}
