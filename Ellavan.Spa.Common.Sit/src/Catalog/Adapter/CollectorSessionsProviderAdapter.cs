/*
 * Turns a provider of ICollectorSessionsExtended into a provider of ICollectorSessions. It asks
 * the inner provider on each request and wraps the result in a CollectorSessionsAdapter.
 */
using System;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;

namespace Ellavan.Spa.Common.Sit.Catalog.Adapter
{
  internal class CollectorSessionsProviderAdapter : IProvider<ICollectorSessions>
  {
    private readonly IProvider<ICollectorSessionsExtended> collectorSessionsProvider;

    public CollectorSessionsProviderAdapter(IProvider<ICollectorSessionsExtended> collectorSessionsProvider)
    {
      if (collectorSessionsProvider == null)
      {
        throw new ArgumentNullException(nameof(collectorSessionsProvider));
      }

      this.collectorSessionsProvider = collectorSessionsProvider;
    }

    /// <summary>
    /// Nothing is cached: each call fetches from the inner provider again and builds a new adapter
    /// around whatever it returns.
    /// </summary>
    public ICollectorSessions Get()
    {
      ICollectorSessionsExtended catalogCollectorSessions = collectorSessionsProvider.Get();
      return ToCollectorSessions(catalogCollectorSessions);
    }

    private static ICollectorSessions ToCollectorSessions(ICollectorSessionsExtended catalogCollectorSessionsExtended)
    {
      return new CollectorSessionsAdapter(catalogCollectorSessionsExtended);
    }
  }
}
