/*
 * Supplies the extended container of sessions for one fixed agent id. On each request it asks the
 * collector provider for the current collector, then returns that agent's container, creating it
 * first when absent.
 */
using System;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;

namespace Ellavan.Spa.Common.Sit.Catalog.Adapter
{
  internal class ContainerSessionsExtendedProviderAdapter : IProvider<IContainerSessionsExtended>
  {
    private readonly Guid agentId;
    private readonly IProvider<ICollectorSessionsExtended> collectorSessionsProvider;

    public ContainerSessionsExtendedProviderAdapter(Guid agentId, IProvider<ICollectorSessionsExtended> collectorSessionsProvider)
    {
      if (collectorSessionsProvider == null)
      {
        throw new ArgumentNullException(nameof(collectorSessionsProvider));
      }

      this.agentId = agentId;
      this.collectorSessionsProvider = collectorSessionsProvider;
    }

    /// <summary>
    /// Get-or-create: when agentId is not yet a key, Create(agentId) runs and its result is
    /// returned; otherwise the existing entry is read. Items is evaluated twice on the
    /// existing-entry path.
    /// </summary>
    public IContainerSessionsExtended Get()
    {
      ICollectorSessionsExtended collectorSessions = collectorSessionsProvider.Get();
      if (!collectorSessions.Items.ContainsKey(agentId))
      {
        return collectorSessions.Create(agentId);
      }

      return collectorSessions.Items[agentId];
    }
  }
}
