/*
 * For each container key, creates and caches one UI facade and one database facade on demand, and
 * connects them once both exist. Wiring points the UI facade's historical-session remove and
 * upload handlers at the database facade, and deleting either side clears those handlers. Creating
 * a database facade subscribes to its zero-session upload-state event, which forwards a
 * ZeroSessionUploadStateChangedMessage to the message handler; deleting the facade unsubscribes.
 * One monitor lock guards the explicit interface members, and Dispose deletes all UI facades
 * before all database facades.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.CreationRepository;
using Ellavan.Common.Sit.Database;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Manager.Messaging;
using Ellavan.Common.Sit.OperationService.Messaging.Handler;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Status;
using Ellavan.Common.Sit.UI;

namespace Ellavan.Common.Sit.Manager.CreationRepository
{
  internal class ContainerComponentsCreationRepository
    : ICreationRepository<ContainerKey, IContainerUIFacade>, IProvider<ContainerKey, IContainerUIFacade>,
      ICreationRepository<ContainerKey, IContainerDatabaseFacade>, IProvider<ContainerKey, IContainerDatabaseFacade>,
      IDisposable
  {
    private readonly IMessageHandler _messageHandler;
    /// <summary>
    /// Called after a UI facade has been removed. It may be null, since it is called through
    /// ?.Invoke.
    /// </summary>
    private readonly Action<ContainerKey> _onDeleteUIFacade;
    private readonly Action<ContainerKey> _onDeleteDatabaseFacade;
    private readonly ICreationPolicy<ContainerKey, IContainerUIFacade> _uiFacadeCreationPolicy;
    private readonly ICreationPolicy<ContainerKey, IContainerDatabaseFacade> _databaseFacadeCreationPolicy;
    private readonly Dictionary<ContainerKey, IContainerUIFacade> _uiFacades;
    private readonly Dictionary<ContainerKey, IContainerDatabaseFacade> _databaseFacades;
    /// <summary>
    /// Holds the exact delegate subscribed for each key. Unsubscribing needs that same instance,
    /// and a newly built lambda would not match it.
    /// </summary>
    private readonly Dictionary<ContainerKey, EventHandler> _uploadStateEventHandlers;
    private readonly ILockPolicy _lockPolicy;

    /// <summary>
    /// Chains to the private constructor, which creates the dictionaries and the lock. Only the
    /// message handler and the two policies are null-checked, so both delete callbacks are
    /// optional.
    /// </summary>
    public ContainerComponentsCreationRepository(
      IMessageHandler messageHandler,
      FunctionCreationPolicy<ContainerKey, IContainerUIFacade> uiFacadeCreationPolicy,
      ICreationPolicy<ContainerKey, IContainerDatabaseFacade> databaseFacadeCreationPolicy,
      Action<ContainerKey> onDeleteUIFacade,
      Action<ContainerKey> onDeleteDatabaseFacade = null)
      : this()
    {
      if (messageHandler == null) throw new ArgumentNullException(nameof(messageHandler));
      if (uiFacadeCreationPolicy == null) throw new ArgumentNullException(nameof(uiFacadeCreationPolicy));
      if (databaseFacadeCreationPolicy == null) throw new ArgumentNullException(nameof(databaseFacadeCreationPolicy));

      _messageHandler = messageHandler;
      _uiFacadeCreationPolicy = uiFacadeCreationPolicy;
      _databaseFacadeCreationPolicy = databaseFacadeCreationPolicy;

      _onDeleteUIFacade = onDeleteUIFacade;
      _onDeleteDatabaseFacade = onDeleteDatabaseFacade;
    }

    private ContainerComponentsCreationRepository()
    {
      _uploadStateEventHandlers = new Dictionary<ContainerKey, EventHandler>();

      _uiFacades = new Dictionary<ContainerKey, IContainerUIFacade>();
      _databaseFacades = new Dictionary<ContainerKey, IContainerDatabaseFacade>();

      _lockPolicy = new MonitorResourceLock();
    }

    /// <summary>
    /// The lock stays held while the facade is created and wired, so two callers cannot both create
    /// a facade for the same key.
    /// </summary>
    IContainerUIFacade
      IProvider<ContainerKey, IContainerUIFacade>.Get(ContainerKey key)
    {
      using (new AutoLock(_lockPolicy))
      {
        return GetUIFacade(key);
      }
    }

    IContainerDatabaseFacade
      IProvider<ContainerKey, IContainerDatabaseFacade>.Get(ContainerKey key)
    {
      using (new AutoLock(_lockPolicy))
      {
        return GetDatabaseFacade(key);
      }
    }

    void ICreationRepository<ContainerKey, IContainerUIFacade>.Delete(ContainerKey key)
    {
      using (new AutoLock(_lockPolicy))
      {
        Delete(key);
      }
    }

    /// <summary>
    /// Unwires any UI facade for the key, unsubscribes the event and removes the database facade. A
    /// later Get then creates and wires a fresh one.
    /// </summary>
    void ICreationRepository<ContainerKey, IContainerDatabaseFacade>.Delete(ContainerKey key)
    {
      using (new AutoLock(_lockPolicy))
      {
        DeleteDatabaseFacade(key);
      }
    }

    /// <summary>
    /// Deleting UI facades first means each one is unwired while its database facade still exists.
    /// The later database deletes then find no UI facade and only unsubscribe. Each Delete call
    /// takes the lock on its own.
    /// </summary>
    public void Dispose()
    {
      DeleteAllUi();
      DeleteAllBackendFacades();
    }

    private IContainerUIFacade GetUIFacade(ContainerKey key)
    {
      IContainerUIFacade uiFacade;
      // If the UI facade for key K is created when K's database facade already exists, it is wired
      // now. Otherwise GetDatabaseFacade wires both when it creates the database facade.
      if (!_uiFacades.TryGetValue(key, out uiFacade))
      {
        uiFacade = _uiFacadeCreationPolicy.Create(key);

        // The facade is cached only after Create returns, so a throwing policy leaves nothing
        // cached for the key.
        _uiFacades.Add(key, uiFacade);

        IContainerDatabaseFacade databaseServices;
        if (_databaseFacades.TryGetValue(key, out databaseServices))
          WireContainerComponents(uiFacade, databaseServices, key);
      }

      return uiFacade;
    }

    private IContainerDatabaseFacade GetDatabaseFacade(ContainerKey key)
    {
      IContainerDatabaseFacade databaseFacade;
      if (!_databaseFacades.TryGetValue(key, out databaseFacade))
      {
        databaseFacade = _databaseFacadeCreationPolicy.Create(key);

        _databaseFacades.Add(key, databaseFacade);

        // Runs only for a key that is not yet cached, so the Add in AddEventHandler never meets a
        // duplicate key while the two dictionaries stay in step.
        AddEventHandler(databaseFacade, key);

        IContainerUIFacade uiFacade;
        if (_uiFacades.TryGetValue(key, out uiFacade))
          WireContainerComponents(uiFacade, databaseFacade, key);
      }

      return databaseFacade;
    }

    /// <summary>
    /// Unwires the UI facade, removes it and invokes the delete callback, so a later Get creates
    /// and wires a new one.
    /// </summary>
    private void Delete(ContainerKey key)
    {
      IContainerUIFacade uiFacade;
      if (_uiFacades.TryGetValue(key, out uiFacade))
      {
        IContainerDatabaseFacade databaseServices;
        if (_databaseFacades.TryGetValue(key, out databaseServices))
          UnWireContainerComponents(uiFacade, databaseServices);

        _uiFacades.Remove(key);

        _onDeleteUIFacade?.Invoke(key);
      }
    }

    private void DeleteDatabaseFacade(ContainerKey key)
    {
      IContainerDatabaseFacade databaseServices;
      if (_databaseFacades.TryGetValue(key, out databaseServices))
      {
        IContainerUIFacade uiFacade;
        if (_uiFacades.TryGetValue(key, out uiFacade))
          UnWireContainerComponents(uiFacade, databaseServices);

        // Unsubscribing before removal stops event messages for a container whose facade has been
        // deleted.
        RemoveEventHandler(databaseServices, key);

        _databaseFacades.Remove(key);

        _onDeleteDatabaseFacade?.Invoke(key);
      }
    }

    private void AddEventHandler(IContainerDatabaseFacade databaseFacade, ContainerKey key)
    {
      // The lambda captures the key, so each message names the container whose facade raised the
      // event.
      EventHandler eventHandler =
        (sender, e) =>
        {
          _messageHandler.HandleMessage(new ZeroSessionUploadStateChangedMessage(key));
        };

      _uploadStateEventHandlers.Add(key, eventHandler);

      databaseFacade.OnZeroSessionUploadStateChanged += eventHandler;
    }

    private void RemoveEventHandler(IContainerDatabaseFacade databaseFacade, ContainerKey key)
    {
      EventHandler eventHandler;
      if (_uploadStateEventHandlers.TryGetValue(key, out eventHandler))
      {
        databaseFacade.OnZeroSessionUploadStateChanged -= eventHandler;

        _uploadStateEventHandlers.Remove(key);
      }
    }

    private void WireContainerComponents(IContainerUIFacade uiFacade, IContainerDatabaseFacade databaseFacade, ContainerKey key)
    {
      // The handlers capture this database facade instance. If that facade is deleted, the UI
      // handlers are cleared, and a new facade created later is wired again.
      uiFacade.OnHistoricalSessionRemoveHandler = (dt, tkn) => RemoveHistoricalSession(databaseFacade, dt, tkn);
      uiFacade.OnHistoricalSessionUploadHandler = (dt, onStatusChanged, tkn) => UploadHistoricalSession(databaseFacade, dt, onStatusChanged, tkn);
    }

    private void UnWireContainerComponents(IContainerUIFacade uiFacade, IContainerDatabaseFacade databaseFacade)
    {
      uiFacade.OnHistoricalSessionRemoveHandler = null;

      uiFacade.OnHistoricalSessionUploadHandler = null;
    }

    private void DeleteAllUi()
    {
      // ToList takes a snapshot because each Delete removes its entry. Removing entries while
      // enumerating Keys directly would throw InvalidOperationException.
      foreach (var key in _uiFacades.Keys.ToList())
        ((ICreationRepository<ContainerKey, IContainerUIFacade>)this).Delete(key);
    }

    private void DeleteAllBackendFacades()
    {
      foreach (var key in _databaseFacades.Keys.ToList())
        ((ICreationRepository<ContainerKey, IContainerDatabaseFacade>)this).Delete(key);
    }

    /// <summary>
    /// Passes the call through to the database facade captured at wiring time, along with its
    /// status callback and cancellation token.
    /// </summary>
    private void UploadHistoricalSession(IContainerDatabaseFacade containerDatabaseFacade, DateTime dt, Action<ItemKey, StatusLevel, Exception> onStatusChanged, Cancellation.ICancellationToken tkn)
    {
      containerDatabaseFacade.UploadHistoricalSession(dt, onStatusChanged, tkn);
    }

    private void RemoveHistoricalSession(IContainerDatabaseFacade containerDatabaseFacade, DateTime dt, Cancellation.ICancellationToken tkn)
    {
      containerDatabaseFacade.RemoveHistoricalSession(dt, tkn);
    }
  }
}
