namespace SoltaRia.GALRILOR.Applications.Views
{
    /// <summary>
    /// Named by an alias in EditBooksParametersViewModel; no member of it is called.
    /// </summary>
    public static class MessageBox
    {
    }
}
