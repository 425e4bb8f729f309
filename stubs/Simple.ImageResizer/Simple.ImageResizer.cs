// Stand-in for the Simple.ImageResizer library: the program imports its namespace and calls nothing in it.
namespace Simple.ImageResizer
{
    internal static class Placeholder
    {
    }
}
