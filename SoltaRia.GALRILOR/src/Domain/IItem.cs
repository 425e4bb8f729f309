/*
 * Minimal item contract of a settable Name and a Refresh method; IItemsViewModel requires it of
 * its items.
 */
namespace SoltaRia.GALRILOR.Domain
{
    public interface IItem
    {
        string Name { get; set; }

        void Refresh();
    }
}
