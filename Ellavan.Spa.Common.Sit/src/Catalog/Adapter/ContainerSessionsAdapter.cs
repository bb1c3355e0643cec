/*
 * Exposes an IContainerSessionsExtended through the narrower IContainerSessions interface. Items,
 * Create and Delete are passed straight to the wrapped object.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Catalog.Session;

namespace Ellavan.Spa.Common.Sit.Catalog.Adapter
{
  internal class ContainerSessionsAdapter : IContainerSessions
  {
    private readonly IContainerSessionsExtended containerSessionsExtended;

    public ContainerSessionsAdapter(IContainerSessionsExtended containerSessionsExtended)
    {
      if (containerSessionsExtended == null)
      {
        throw new ArgumentNullException(nameof(containerSessionsExtended));
      }

      this.containerSessionsExtended = containerSessionsExtended;
    }

    /// <summary>
    /// Hands back the inner object's dictionary reference itself, with no copy or wrapping made
    /// here.
    /// </summary>
    public IDictionary<DateTime, ISession> Items => containerSessionsExtended.Items;

    public ISession Create(DateTime sessionId)
    {
      return containerSessionsExtended.Create(sessionId);
    }

    public void Delete(DateTime sessionId)
    {
      containerSessionsExtended.Delete(sessionId);
    }
  }
}
