/*
 * Presents an ICollectorSessionsExtended as an ICollectorSessions by forwarding every call to the
 * wrapped instance. Containers read through Items are wrapped one by one in
 * ContainerSessionsAdapter, so callers see only the narrower container interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Catalog.Session;

namespace Ellavan.Spa.Common.Sit.Catalog.Adapter
{
  internal class CollectorSessionsAdapter : ICollectorSessions
  {
    private readonly ICollectorSessionsExtended collectorSessionsExtended;

    public CollectorSessionsAdapter(ICollectorSessionsExtended collectorSessionsExtended)
    {
      if (collectorSessionsExtended == null)
      {
        throw new ArgumentNullException(nameof(collectorSessionsExtended));
      }

      this.collectorSessionsExtended = collectorSessionsExtended;
    }

    /// <summary>
    /// Builds a new Dictionary on every read, with a fresh ContainerSessionsAdapter for each value,
    /// so adding or removing keys in the returned map does not touch the inner collection.
    /// </summary>
    public IDictionary<Guid, IContainerSessions> Items => collectorSessionsExtended.Items
                                                                                    .ToDictionary(p => p.Key, p => ToContainerSessions(p.Value));

    /// <summary>
    /// Returns the inner object's result as is, without the ContainerSessionsAdapter wrapping that
    /// Items applies.
    /// </summary>
    public IContainerSessions Create(Guid agentId)
    {
      return collectorSessionsExtended.Create(agentId);
    }

    public void Delete(Guid agentId)
    {
      collectorSessionsExtended.Delete(agentId);
    }

    /// <summary>
    /// Each call makes a new adapter, so two reads of Items give distinct wrapper objects for the
    /// same container.
    /// </summary>
    private static IContainerSessions ToContainerSessions(IContainerSessionsExtended containerSessionsExtended)
    {
      return new ContainerSessionsAdapter(containerSessionsExtended);
    }
  }
}
