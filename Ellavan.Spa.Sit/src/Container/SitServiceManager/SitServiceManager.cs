/*
 * Keeps one StateInTimeServiceProxy per configured item of a container, keyed by HostItemKey, and
 * runs collects, stops and snapshot checks across them. Every public method takes the same lock
 * and then calls its Internal counterpart, so changes to the proxy dictionary never overlap with
 * loops over it. UpdateConfiguration has to run first: it stores the item configuration map,
 * creates and starts proxies for newly listed items, and stops and disposes proxies whose items
 * are gone. Until then the dictionary is empty and the other operations do nothing. Outcomes for
 * each item are mostly reported to the IStatusRegistrator instead of being thrown, and the
 * proxies' collect events are raised again as this manager's own events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Collect;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Status;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Sit.Container.SitServiceManager
{
    internal class SitServiceManager : ISitServiceManager
    {
        private readonly IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> _hostConfigurationManager;
        private readonly IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> _proxyContextCreationPolicy;
        /// <summary>
        /// Live proxies by item key. Entries are added only in AddAndStartProxy and removed only in
        /// RemoveAndStopProxy, both of which run under _syncLock.
        /// </summary>
        private readonly Dictionary<HostItemKey, StateInTimeServiceProxy> _proxies;
        private readonly ILockPolicy _syncLock;
        /// <summary>
        /// Null until the first UpdateConfiguration and replaced as a whole on each update. Proxies
        /// read it lazily through LookupItemConfiguration, so they see the latest map.
        /// </summary>
        private IDictionary<HostItemKey, ItemConfiguration> _itemConfigurationMap;
        private readonly ILog _logger;
        private readonly Guid _containerId;
        /// <summary>
        /// Each event starts with an empty handler, so it holds a delegate even when nobody
        /// subscribes.
        /// </summary>
        public event EventHandler<HostItemKeyEventArgs> CollectStartedOnItem = delegate { };
        public event EventHandler<HostItemKeyEventArgs> CollectFinishedOnItem = delegate { };
        public event EventHandler<HostItemKeyEventArgs> CollectFailedOnItem = delegate { };
        public event EventHandler<HostItemKeyEventArgs> CollectCancelledOnItem = delegate { };
        public event EventHandler<HostItemKeyEventArgs> ItemAdded = delegate { };
        public event EventHandler<HostItemKeyEventArgs> ItemRemoved = delegate { };
        public event EventHandler<HostItemSnapshotEventArgs> SnapshotsAvailable = delegate { };
        public event EventHandler<HostItemCollectStatusLevelEventArgs> CollectStatusLevelChangedOnItem = delegate { };

        /// <summary>
        /// Chains to the private constructor so that the lock is created in one place.
        /// </summary>
        public SitServiceManager(Guid containerId, IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager, IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> proxyContextCreationPolicy, ILog logger)
            : this()
        {
            _containerId = containerId;
            _hostConfigurationManager = hostConfigurationManager;
            _proxyContextCreationPolicy = proxyContextCreationPolicy;
            _logger = logger;
            _proxies = new Dictionary<HostItemKey, StateInTimeServiceProxy>();
        }

        private SitServiceManager()
        {
            _syncLock = new MonitorResourceLock();
        }

        public void ScheduleCollect(IStatusRegistrator statusRegistrator)
        {
            // The same lock guards every public entry point, so one caller's loop over _proxies
            // cannot run while another caller is adding or removing proxies.
            using (new AutoLock(_syncLock))
                InternalScheduleCollect(statusRegistrator);
        }

        public void ScheduleCollectItem(IStatusRegistrator statusRegistrator, string item)
        {
            using (new AutoLock(_syncLock))
                InternalScheduleCollectItem(statusRegistrator, item);
        }

        public void ScheduleCollectFailedItems(IStatusRegistrator statusRegistrator)
        {
            using (new AutoLock(_syncLock))
                InternalScheduleCollectFailedItems(statusRegistrator);
        }

        public void Stop()
        {
            using (new AutoLock(_syncLock))
                InternalStop();
        }

        public void CheckAvailableSnapshots(IStatusRegistrator statusRegistrator)
        {
            using (new AutoLock(_syncLock))
                InternalCheckAvailableSnapshots(statusRegistrator);
        }

        public void UpdateConfiguration(ContainerConfiguration config, IStatusRegistrator statusRegistrator)
        {
            using (new AutoLock(_syncLock))
                InternalUpdateConfiguration(config, statusRegistrator);
        }

        private void InternalScheduleCollect(IStatusRegistrator statusRegistrator)
        {
            // Each proxy is started on its own, so a failure on one item is recorded and the loop
            // moves on to the rest.
            foreach (var item in _proxies)
            {
                try
                {
                    item.Value.StartCollect();
                    statusRegistrator.AddItemSucceeded(SitServiceContext.IScheduleCollect.ToString(), item.Key);
                }
                catch (Exception ex)
                {
                    statusRegistrator.AddItemFailed(SitServiceContext.IScheduleCollect.ToString(), item.Key, ex);
                }
            }
        }

        private void InternalScheduleCollectItem(IStatusRegistrator statusRegistrator, string item)
        {
            // Built from the container id and the caller's raw string, so there is a key to report
            // even when no proxy matches.
            var proxyKey = new HostItemKey()
            {
                ContainerId = _containerId.ToString(),
                ItemValue = item
            };

            try
            {
                // Matching compares only ItemValue and ignores case, so "ItemA" finds a proxy
                // keyed "itema". When nothing matches, FirstOrDefault gives a default pair whose
                // Value is null.
                var proxy = _proxies.FirstOrDefault((k) => k.Key.ItemValue.Equals(item, StringComparison.OrdinalIgnoreCase)).Value;
                if (proxy == null)
                {
                    // Thrown inside the try, so an unknown item ends up as a failed status entry
                    // and does not escape to the caller.
                    throw new ArgumentException("Item '" + item + "' isn't registered as a collect item.");
                }
                proxy.StartCollect();
                statusRegistrator.AddItemSucceeded(SitServiceContext.IScheduleCollectItem.ToString(), proxyKey);
            }
            catch (Exception ex)
            {
                statusRegistrator.AddItemFailed(SitServiceContext.IScheduleCollectItem.ToString(), proxyKey, ex);
            }
        }

        private void InternalScheduleCollectFailedItems(IStatusRegistrator statusRegistrator)
        {
            foreach (var item in _proxies)
            {
                try
                {
                    // Only proxies whose status level is Error are restarted. The others are still
                    // recorded as succeeded under the IScheduleCollect context.
                    if (item.Value.GetCollectStatusLevelFromInstance() == Services.Interfaces.LogEventLevel.Error)
                    {
                        item.Value.StartCollect();
                    }
                    statusRegistrator.AddItemSucceeded(SitServiceContext.IScheduleCollect.ToString(), item.Key);
                }
                catch (Exception ex)
                {
                    statusRegistrator.AddItemFailed(SitServiceContext.IScheduleCollect.ToString(), item.Key, ex);
                }
            }
        }

        private void InternalStop()
        {
            foreach (var item in _proxies)
            {
                // There is no try here, so an exception from one proxy ends the loop and
                // propagates out of Stop.
                item.Value.Stop();
            }
        }
  
        private void InternalCheckAvailableSnapshots(IStatusRegistrator statusRegistrator)
        {
            foreach (var item in _proxies)
            {
                try
                {
                    List<string> availableSnapshots = item.Value.GetAvailableSnapshots();
                    // A null or empty list raises no event but still counts as a success for that
                    // item.
                    if (availableSnapshots != null && availableSnapshots.Any())
                    {
                        FireSnapshotAvailableEvent(item.Key, availableSnapshots);
                    }
                    statusRegistrator.AddItemSucceeded(SitServiceContext.ICheckAvailableSnapshots.ToString(), item.Key);
                }
                catch (Exception ex)
                {
                    statusRegistrator.AddItemFailed(SitServiceContext.ICheckAvailableSnapshots.ToString(), item.Key, ex);
                }
            }
        }

        private void InternalUpdateConfiguration(ContainerConfiguration config, IStatusRegistrator statusRegistrator)
        {
            // The map is stored before proxies are created because new proxies resolve their
            // configuration from this field. New items are started before removed items are
            // stopped.
            _itemConfigurationMap = config.ItemConfigurationMap;
            StartNewProxies(_itemConfigurationMap, statusRegistrator);
            StopRemovedProxies(_itemConfigurationMap, statusRegistrator);
        }

        private void StartNewProxies(IDictionary<HostItemKey, ItemConfiguration> itemMap, IStatusRegistrator statusRegistrator)
        {
            foreach (var item in itemMap)
            {
                // A proxy that already exists is kept as it is. Changes to its configuration reach
                // it through the lazy lookup, not through a restart.
                if (_proxies.ContainsKey(item.Key)) continue;

                // A proxy is created only when the host configuration knows the key and gives it a
                // non-empty FarmId. Other items are skipped with no status entry, and because they
                // never enter _proxies, the next update checks them again.
                if (!IsItemNotImportedToFarm(item.Key))
                {
                    AddAndStartProxy(item.Key, item.Value, statusRegistrator);
                }
            }
        }

        private void StopRemovedProxies(IDictionary<HostItemKey, ItemConfiguration> itemMap, IStatusRegistrator statusRegistrator)
        {
            // A copy of the keys is taken because RemoveAndStopProxy removes entries, and changing
            // a Dictionary while enumerating it throws.
            foreach (var item in _proxies.Keys.ToList())
            {
                if (itemMap.ContainsKey(item)) continue;
                
                RemoveAndStopProxy(item, statusRegistrator);
            }
        }

        private void AddAndStartProxy(HostItemKey key, ItemConfiguration itemConfiguration, IStatusRegistrator statusRegistrator)
        {
            try
            {
                // Handlers are attached before Start so that events raised during startup are
                // already forwarded.
                var proxy = new StateInTimeServiceProxy(key, _proxyContextCreationPolicy, CreateItemConfigurationContextCreationPolicy(), _logger);
                proxy.CollectStarted += proxy_CollectStarted;
                proxy.CollectFinished += proxy_CollectFinished;
                proxy.CollectFailed += proxy_CollectFailed;
                proxy.CollectCancelled += proxy_CollectCancelled;
                proxy.CollectStatusLevelChanged += proxy_CollectStatusLevelChanged;
                proxy.Start();
                // The proxy is stored only after Start returns. If construction or Start throws,
                // it is not kept, the failure is recorded, and a later update tries the item
                // again.
                _proxies.Add(key, proxy);
                ItemAdded?.Invoke(this, new HostItemKeyEventArgs(key));
                statusRegistrator.AddItemSucceeded(SitServiceContext.IUpdateConfiguration.ToString(), key);
            }
            catch (Exception ex)
            {
                statusRegistrator.AddItemFailed(SitServiceContext.IUpdateConfiguration.ToString(), key, ex);
            }
        }

        private void RemoveAndStopProxy(HostItemKey key, IStatusRegistrator statusRegistrator)
        {
            try
            {
                var proxy = _proxies[key];
                // The proxy is stopped before the handlers are detached, so any events it raises
                // while stopping still reach this manager's subscribers.
                proxy.Stop(); 
                proxy.CollectStarted -= proxy_CollectStarted;
                proxy.CollectFinished -= proxy_CollectFinished;
                proxy.CollectFailed -= proxy_CollectFailed;
                proxy.CollectCancelled -= proxy_CollectCancelled;
                proxy.CollectStatusLevelChanged -= proxy_CollectStatusLevelChanged;
                proxy.Dispose();
                // If Stop or Dispose throws, the entry stays in the dictionary, and the next
                // update tries to remove it again.
                _proxies.Remove(key);
                ItemRemoved?.Invoke(this, new HostItemKeyEventArgs(key));
                statusRegistrator.AddItemSucceeded(SitServiceContext.IUpdateConfiguration.ToString(), key);
            }
            catch (Exception ex)
            {
                statusRegistrator.AddItemFailed(SitServiceContext.IUpdateConfiguration.ToString(), key, ex);
            }
        }

        private bool IsItemNotImportedToFarm(HostItemKey lItemHostKey)
        {
            var itemConfiguration = _hostConfigurationManager.TryGetItemByKey(lItemHostKey);
            // A missing host configuration and an empty FarmId both count as not imported.
            return itemConfiguration == null || itemConfiguration.FarmId == Guid.Empty;
        }

        private IContextCreationPolicy<ItemConfiguration, HostItemKey> CreateItemConfigurationContextCreationPolicy()
        {
            // The adapter calls LookupItemConfiguration each time it is used, so it reads whatever
            // map is current at that moment.
            return new ContextCreationPolicyAdapter<ItemConfiguration, HostItemKey>(itemKey => LookupItemConfiguration(itemKey));
        }

        private ItemConfiguration LookupItemConfiguration(HostItemKey itemKey)
        {
            // An item missing from the current map raises KeyNotFoundException with the key in the
            // message. This happens, for example, after an update drops the item while its proxy
            // is still using the adapter.
            if (!_itemConfigurationMap.ContainsKey(itemKey))
            {
                throw new KeyNotFoundException(string.Format("The Sit configuration item map doesn't contain a configuration for item '{0}'", itemKey));
            }

            return _itemConfigurationMap[itemKey];
        }

        private void proxy_CollectFailed(object sender, HostItemKeyEventArgs e)
        {
            // The handlers forward the proxy's event arguments unchanged but give this manager as
            // the sender.
            CollectFailedOnItem?.Invoke(this, e);
        }

        private void proxy_CollectCancelled(object sender, HostItemKeyEventArgs e)
        {
            CollectCancelledOnItem?.Invoke(this, e);
        }

        private void proxy_CollectFinished(object sender, HostItemKeyEventArgs e)
        {
            CollectFinishedOnItem?.Invoke(this, e);
        }

        private void proxy_CollectStarted(object sender, HostItemKeyEventArgs e)
        {
            CollectStartedOnItem?.Invoke(this, e);
        }

        private void proxy_CollectStatusLevelChanged(object sender, HostItemCollectStatusLevelEventArgs e)
        {
            CollectStatusLevelChangedOnItem?.Invoke(this, e);
        }

        private void FireSnapshotAvailableEvent(HostItemKey key, List<string> availableSnapshots)
        {
            // The list is handed to subscribers as it is, without copying, and the event is raised
            // only from InternalCheckAvailableSnapshots while the lock is held.
            var snapshotAvailableEventArgs = new HostItemSnapshotEventArgs(key, availableSnapshots);
            SnapshotsAvailable?.Invoke(this, snapshotAvailableEventArgs);
        }
    }
}
