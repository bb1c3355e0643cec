/*
 * Provides the ZeroSession of the container that another provider yields, fetching that container
 * again on each request.
 */
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Catalog.Session;

namespace Ellavan.Spa.Common.Sit.Catalog.Adapter
{
  internal class ZeroSessionProviderAdapter : IProvider<ISession>
  {
    private readonly IProvider<IContainerSessionsExtended> containerSessionsExtendedProvider;

    public ZeroSessionProviderAdapter(IProvider<IContainerSessionsExtended> containerSessionsExtendedProvider)
    {
      // The provider is checked with Throw.IfNullElseReturn before it is stored.
      this.containerSessionsExtendedProvider = Throw.IfNullElseReturn(containerSessionsExtendedProvider, nameof(containerSessionsExtendedProvider));
    }

    /// <summary>
    /// No result is kept between calls, so each Get reflects whatever container the inner provider
    /// returns at that moment.
    /// </summary>
    public ISession Get()
    {
      IContainerSessionsExtended containerSessions = containerSessionsExtendedProvider.Get();
      return containerSessions.ZeroSession;
    }
  }
}
