namespace SoltaRia.GALRILOR.Domain.POCO
{
    /// <summary>
    /// Bindings a scanned file sets on its own.
    /// </summary>
    public enum Format
    {
        Audible
    }
}
