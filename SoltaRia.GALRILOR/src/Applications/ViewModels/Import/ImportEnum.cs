/*
 * Import sources, each pinned to a fixed integer from 0 to 4.
 */
namespace SoltaRia.GALRILOR.Applications.ViewModels.Import
{
    public enum ImportEnum
    {
        Calibre = 0,
        BookCat = 1,
        Text = 2,
        Google = 3,
        Galrilor = 4,
    }
}
