// Sub-namespaces of the shared library that files import without using a type from them.
namespace SoltaRia.Common.Extensions
{
}

namespace SoltaRia.Common.Annotations
{
}

namespace SoltaRia.Common.Script
{
}

namespace SoltaRia.Common.Interfaces
{
}

// The maker's data-access library, imported by a view model without a type used from it.
namespace SoltaRia.DataRepository
{
}
