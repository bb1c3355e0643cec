/*
 * Declares the top-level session provider, which returns the Sit session provider for one
 * container by its string id, or the providers for all containers.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.SessionProvider
{
    using System.Collections.Generic;

    public interface IAuditedSystemSitSessionsProvider
    {
        IContainerSitSessionsProvider GetContainerSitSessionProvider(string containerId);

        IEnumerable<IContainerSitSessionsProvider> GetContainerSitSessionProviders();
    }
}
