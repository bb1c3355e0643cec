using System;
using Ellavan.Spa.Common.Sit.Catalog.Session;

// Lost catalog interfaces of Ellavan.Spa.Common.Sit, written from their implementations
// (FolderContainerSessions, CatalogCollectorSessions(Extended) and the catalog decorators):
// a container's sessions keyed by their time, a collector's containers keyed by container id.
namespace Ellavan.Spa.Common.Sit.Catalog.ContainerSessions
{
    internal interface IContainerSessions : ICatalog<DateTime, ISession>
    {
    }
}

namespace Ellavan.Spa.Common.Sit.Catalog.CollectorSessions
{
    using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;

    internal interface ICollectorSessions : ICatalog<Guid, IContainerSessions>
    {
    }

    internal interface ICollectorSessionsExtended : ICatalog<Guid, IContainerSessionsExtended>
    {
    }
}
