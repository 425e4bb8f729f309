/*
 * Delegate type for any parameterless method that returns nothing.
 */
namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    public delegate void WorkDelegate();
}
