// Namespaces the readers import without using a type from them.
namespace SoltaRia.GALRILOR.Applications.Scan.GUI
{
}

namespace SoltaRia.GALRILOR.Applications.Scan.Interfaces
{
}

namespace SoltaRia.GALRILOR.Applications.Scan.FileTypes.LRF
{
}

namespace SoltaRia.GALRILOR.Applications.Scan.FileTypes.MOBI.Internal
{
}

namespace SoltaRia.GALRILOR.Applications.Scan.FileTypes.XPS
{
}

namespace SoltaRia.GALRILOR.Applications.MetaData
{
}

namespace SoltaRia.GALRILOR.Applications.DataAccess
{
}

namespace SoltaRia.GALRILOR.Applications.Implementations
{
}

namespace SoltaRia.GALRILOR.Domain.Services
{
}

namespace SoltaRia.GALRILOR.Domain.UnitOfWork
{
}

namespace SoltaRia.GALRILOR.Domains.Primitives
{
}
