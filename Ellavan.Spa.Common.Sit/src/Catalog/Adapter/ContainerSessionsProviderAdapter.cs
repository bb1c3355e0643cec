/*
 * Returns the container of sessions for one fixed agent, working against the narrower
 * ICollectorSessions interface. Each request fetches the collector anew and creates the agent's
 * container if it is missing.
 */
using System;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;

namespace Ellavan.Spa.Common.Sit.Catalog.Adapter
{
  internal class ContainerSessionsProviderAdapter : IProvider<IContainerSessions>
  {
    private readonly Guid agentId;
    private readonly IProvider<ICollectorSessions> collectorSessionsProvider;

    public ContainerSessionsProviderAdapter(Guid agentId, IProvider<ICollectorSessions> collectorSessionsProvider)
    {
      if (collectorSessionsProvider == null)
      {
        throw new ArgumentNullException(nameof(collectorSessionsProvider));
      }

      this.agentId = agentId;
      this.collectorSessionsProvider = collectorSessionsProvider;
    }

    /// <summary>
    /// When the provider is a CollectorSessionsProviderAdapter, each Items access here builds a new
    /// wrapped dictionary, so the lookup and the read use separate copies. Create's result comes
    /// back unwrapped.
    /// </summary>
    public IContainerSessions Get()
    {
      ICollectorSessions collectorSessions = collectorSessionsProvider.Get();
      if (!collectorSessions.Items.ContainsKey(agentId))
      {
        return collectorSessions.Create(agentId);
      }

      return collectorSessions.Items[agentId];
    }
  }
}
