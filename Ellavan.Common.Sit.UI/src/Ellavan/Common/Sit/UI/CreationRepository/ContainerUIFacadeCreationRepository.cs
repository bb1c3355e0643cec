/*
 * Caches one ContainerUIFacadeAdapter per ContainerKey over a shared IUIFacade and routes the
 * facade's historical session upload and remove callbacks to the adapter stored for the callback's
 * key. Get creates and stores an adapter on first request and returns that same instance
 * afterwards, while Delete drops it from the cache. A callback for a key that was never passed to
 * Get, or was deleted, throws InvalidOperationException. Dispose detaches both handlers from the
 * facade but leaves the cached adapters in place.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.CreationRepository;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.Sit.UI.Adapter;

namespace Ellavan.Common.Sit.UI.CreationRepository
{
  /// <summary>
  /// This class designed for containers creation. 
  /// Any calls for the same data container object will return equal containers .
  /// </summary>
  public class ContainerUIFacadeCreationRepository : ICreationRepository<ContainerKey, IContainerUIFacade>
  {
    private readonly Dictionary<ContainerKey, ContainerUIFacadeAdapter> resource;
    private readonly ITracer tracer;
    private readonly IUIFacade uiFacade;

    /// <summary>
    /// Creates a <see cref="ContainerUIFacadeCreationRepository"/>instance.
    /// </summary>
    /// <param name="uiFacade">The uifacade.</param>
    /// <param name="tracer">
    /// The tracer for writing tracing information.
    /// </param>
    public ContainerUIFacadeCreationRepository(IUIFacade uiFacade, ITracer tracer)
      : this()
    {
      if (uiFacade == null)
        throw new ArgumentNullException(nameof(uiFacade));

      if (tracer == null)
        throw new ArgumentNullException(nameof(tracer));

      this.uiFacade = uiFacade;
      this.tracer = tracer;

      // The facade keeps references to this repository's handlers until Dispose sets them back to
      // null.
      uiFacade.OnHistoricalSessionUploadHandler = OnHistoricalSessionUploadHandler;
      uiFacade.OnHistoricalSessionRemoveHandler =
        (key, sessionTime, cancellationToken) =>
          GetAdapter(key).OnHistoricalSessionRemoveHandler(sessionTime, cancellationToken);
    }

    private ContainerUIFacadeCreationRepository()
    {
      resource = new Dictionary<ContainerKey, ContainerUIFacadeAdapter>();
    }

    /// <inheritdoc />
    public IContainerUIFacade Get(ContainerKey context)
    {
      if (!resource.TryGetValue(context, out ContainerUIFacadeAdapter container))
      {
        container = new ContainerUIFacadeAdapter(uiFacade, context);
        resource.Add(context, container);
      }

      return container;
    }


    public void Delete(ContainerKey context)
    {
      // Deleting a key that is not cached does nothing.
      if (resource.TryGetValue(context, out ContainerUIFacadeAdapter container))
      {
        resource.Remove(context);
      }
    }

    /// <inheritdoc />
    public void Dispose()
    {
      uiFacade.OnHistoricalSessionUploadHandler = null;
      uiFacade.OnHistoricalSessionRemoveHandler = null;
    }

    private void OnHistoricalSessionUploadHandler(
      ContainerKey key,
      DateTime sessionTime,
      Action<ItemKey, DateTime, StatusLevel, Exception> progressCallback,
      Cancellation.ICancellationToken cancellationToken)
    {
      // The adapter reports progress with three values, so this lambda adds the session time to
      // give the facade's four-argument progress callback.
      GetAdapter(key).OnHistoricalSessionUploadHandler(sessionTime,
        (itemKey, level, error) => progressCallback(itemKey, sessionTime, level, error),
        cancellationToken);
    }

    private ContainerUIFacadeAdapter GetAdapter(ContainerKey key)
    {
      if (!resource.TryGetValue(key, out ContainerUIFacadeAdapter uiFacadeAdapter))
        throw new InvalidOperationException($"There's no container for key = {key}");

      return uiFacadeAdapter;
    }
  }
}
