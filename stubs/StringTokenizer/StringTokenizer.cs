// Stand-in for the StringTokenizer library: the program imports its namespace and calls nothing in it.
namespace StringTokenizer
{
    internal static class Placeholder
    {
    }
}
