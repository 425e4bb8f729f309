// Namespace the web search view model imports without using a type from it.
namespace SoltaRia.GALRILOR.Domain.Extension
{
}
