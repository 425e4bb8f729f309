// Namespace the bulk web-update view model imports without using a type from it.
namespace SoltaRia.GALRILOR.Applications.ViewModels.WebSearchRootView
{
}
