// Stand-in for the Magpie library: the program imports its namespace and calls nothing in it.
namespace Magpie
{
    internal static class Placeholder
    {
    }
}
