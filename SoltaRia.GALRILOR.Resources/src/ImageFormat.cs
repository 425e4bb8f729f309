namespace SoltaRia.GALRILOR.Resources
{
    /// <summary>
    /// Image format a thumbnail is encoded in.
    /// </summary>
    public enum ImageFormat
    {
        Jpeg
    }
}
