/*
 * Creates, caches and removes health-data providers for containers and for items inside them, each
 * wired to an event log writer shared per container. Providers sit in two concurrent dictionaries
 * and are built lazily by the GetHealthProvider overloads. Log writers sit in a plain dictionary
 * guarded by a monitor lock and are created on first request. A writer's ContainerName starts as
 * the container id and is replaced by the managed-object name found under ConfigurationRootNode,
 * so that property must be set before any provider or writer is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.HostHealth;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Logging;

namespace Ellavan.Spa.Services.SpaServiceHost.Tasks
{
    internal sealed class ContainerLogWriterFactory : IDisposable
    {
        private readonly IStorageAccessor<HostHealthData> _healthStorage;
        private readonly IEventLogWriter _eventWriter;
        private readonly ILockPolicy _lockPolicy;
        /// <summary>
        /// Guards only _logWriters, which is a plain Dictionary; _lockPolicy is not used for
        /// locking here but is handed to each provider factory.
        /// </summary>
        private readonly ILockPolicy _writersLockPolicy;
        private readonly Dictionary<string, EventWriterHostDecorator> _logWriters;
        private readonly ConcurrentDictionary<string, HealthProviderProxy> _containerHealthProviders;
        private readonly ConcurrentDictionary<HostItemKey, HealthProviderProxy> _itemHealthProviders;
        private IConfigurationRootNode _configurationRootNode;

        /// <summary>
        /// Reached through this() from the public constructor, so the writer lock and writer
        /// dictionary exist before any other field is set.
        /// </summary>
        private ContainerLogWriterFactory()
        {
            _writersLockPolicy = new MonitorResourceLock();
            _logWriters = new Dictionary<string, EventWriterHostDecorator>();
        }

        public ContainerLogWriterFactory(
            IStorageAccessor<HostHealthData> healthStorage,
            IEventLogWriter eventWriter,
            IThreadingModel threadingModel,
            ILockPolicy lockPolicy)
            : this()
        {
            _healthStorage = healthStorage;
            _eventWriter = eventWriter;
            _lockPolicy = lockPolicy;
            // The framework dictionary is thread-safe itself and takes no lock object (threadingModel.CreateLockObject()).
            _itemHealthProviders = new ConcurrentDictionary<HostItemKey, HealthProviderProxy>();
            _containerHealthProviders = new ConcurrentDictionary<string, HealthProviderProxy>();
        }

        public IConfigurationRootNode ConfigurationRootNode
        {
            get => _configurationRootNode;
            set
            {
                // The factory takes ownership of the assigned node: replacing it disposes the
                // previous one, and Dispose releases the current one.
                _configurationRootNode?.Dispose();
                _configurationRootNode = value;
            }
        }

        /// <summary>
        /// Builds a new copy on each call, so callers can enumerate it while providers are added or
        /// removed on other threads.
        /// </summary>
        public Dictionary<HostItemKey, HealthProviderProxy> ItemHealthProviders => _itemHealthProviders.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        public HealthProviderProxy GetHealthProvider(string containerId)
        {
            HealthProviderProxy healthProvider;
            if (_containerHealthProviders.TryGetValue(containerId, out healthProvider))
                return healthProvider;

            var provider = new HostHealthDataProviderFactory(_lockPolicy);
            // Container and item providers of the same container share the single writer that
            // GetLogWriter keeps for that container id.
            var logWriter = new ResourceWrapper<IDataSetWriter<LogEventInfo>>(GetLogWriter(containerId), false);
            healthProvider = new HealthProviderProxy(provider.CreateContainer(_healthStorage, logWriter, containerId), true)
            {
                ExcludeFilter = CreateContainerFilter(),
                CustomExcludeEvents = new HashSet<int>
                {
                    2013,
                    2012
                }
            };
            // If another thread stored a provider for this id after TryGetValue missed, the update
            // delegate disposes the one just built, keeps the stored one and points healthProvider
            // at it, so both callers get the same instance.
            _containerHealthProviders.AddOrUpdate(containerId, healthProvider, (s, provider1) =>
            {
                healthProvider.Dispose();
                healthProvider = provider1;
                return healthProvider;
            });
            return healthProvider;
        }

        public HealthProviderProxy GetHealthProvider(HostItemKey hostItemKey)
        {
            HealthProviderProxy healthProvider;
            if (_itemHealthProviders.TryGetValue(hostItemKey, out healthProvider))
                return healthProvider;

            var provider = new HostHealthDataProviderFactory(_lockPolicy);
            var logWriter = new ResourceWrapper<IDataSetWriter<LogEventInfo>>(GetLogWriter(hostItemKey.ContainerId), false);
            healthProvider = new HealthProviderProxy(provider.CreateItem(_healthStorage, logWriter, hostItemKey.ContainerId, hostItemKey.ItemId), true)
            {
                ExcludeFilter = CreateContainerFilter(),
                CustomExcludeEvents = new HashSet<int>
                {
                    2013,
                    2012
                }
            };

            // Same race handling as the container overload, keyed by container id and item id
            // together.
            _itemHealthProviders.AddOrUpdate(hostItemKey, healthProvider, (kvp, provider1) =>
            {
                healthProvider.Dispose();
                healthProvider = provider1;
                return healthProvider;
            });
            return healthProvider;
        }

        /// <summary>
        /// Refreshes the log writers of the containers that are not in the given list
        /// </summary>
        public void RefreshAllLogWriters(IEnumerable<string> containers)
        {
            Dictionary<string, EventWriterHostDecorator> writers;
            using (new AutoLock(_writersLockPolicy))
            {
                // The matching writers are copied under the lock and refreshed outside it.
                // Example: writers for A, B and C with containers {B} refreshes A and C.
                writers = _logWriters.Keys.Except(containers).ToDictionary(id => id, id => _logWriters[id]);
            }
            foreach (var writer in writers)
            {
                RefreshLogWriter(writer.Value, writer.Key);
            }
        }

        /// <summary>
        /// Refreshes the log writer of the container
        /// </summary>
        public void RefreshLogWriter(string containerId)
        {
            // A writer created here has already been refreshed once inside GetLogWriter, so a new
            // container is refreshed twice.
            var logWriter = GetLogWriter(containerId);
            RefreshLogWriter(logWriter, containerId);
        }

        public void TryRemoveHealthProvider(string containerId)
        {
            HealthProviderProxy healthProvider = null;
            if (_containerHealthProviders.TryRemove(containerId, out healthProvider))
            {
                // The provider is deleted before it is disposed, and only when this call actually
                // removed it, so a second call for the same id does nothing to it.
                healthProvider.Delete();
                healthProvider.Dispose();
            }
            // Runs whether or not a provider was found, so the container's log writer is dropped
            // even if no container provider was ever created.
            RemoveLogWriter(containerId);
        }

        public void TryRemoveHealthProvider(HostItemKey hostItemKey)
        {
            HealthProviderProxy healthProvider = null;
            // Unlike the container overload, this leaves the shared container log writer in place.
            if (_itemHealthProviders.TryRemove(hostItemKey, out healthProvider))
            {
                healthProvider.Delete();
                healthProvider.Dispose();
            }
        }

        public void Dispose()
        {
            var healthProvider = _itemHealthProviders.Select(kvp => kvp.Value).ToList();
            // Item providers are released before container providers; both dictionaries are then
            // cleared so later lookups rebuild.
            healthProvider.Dispose(false);
            _itemHealthProviders.Clear();

            healthProvider = _containerHealthProviders.Select(kvp => kvp.Value).ToList();
            healthProvider.Dispose(false);
            _containerHealthProviders.Clear();

            _configurationRootNode?.Dispose();
        }

        private EventWriterHostDecorator GetLogWriter(string containerId)
        {
            EventWriterHostDecorator logWriter;
            using (new AutoLock(_writersLockPolicy))
            {
                if (!_logWriters.ContainsKey(containerId))
                {
                    // The new writer wraps the shared _eventWriter with no insertion strings and
                    // the host-specific insertion string ids.
                    logWriter = new EventWriterHostDecorator(new EventLogAdapter(_eventWriter, new NoLockPolicy(), Array.Empty<string>()),
                        HostEventsHelper.HostSpecialInsertionStringIds);
                    logWriter.ContainerName = containerId;
                    // The name is resolved while the lock is still held and before the writer is
                    // added, so other callers only ever see it already refreshed.
                    RefreshLogWriter(logWriter, containerId);
                    _logWriters.Add(containerId, logWriter);
                }
                return _logWriters[containerId];
            }
        }
         
        private bool RemoveLogWriter(string containerId)
        {
            using (new AutoLock(_writersLockPolicy))
            {
                if (!_logWriters.ContainsKey(containerId))
                    return false;

                // Disposed and removed under the same lock, so GetLogWriter cannot hand out a
                // writer that is being disposed here.
                _logWriters[containerId].Dispose();
                _logWriters.Remove(containerId);
                return true;
            }
        }

        private void RefreshLogWriter(EventWriterHostDecorator logWriter, string containerId)
        {
            string containerName = null;
            // When the container is not found, the current name stays, which for a new writer is
            // the container id set in GetLogWriter.
            if (TryGetContainer(containerId, ref containerName))
                logWriter.ContainerName = containerName;
        }

        private bool TryGetContainer(string containerId, ref string containerName)
        {
            // Throws if ConfigurationRootNode has not been set, since the field is read without a
            // null check.
            var nodes = _configurationRootNode.GetManagedObjectNodes();
            using (var nodesWrapper = new CustomResourceWrapper<ICollection<IACNode>>(
                nodes,
                (resource, disposing) => resource.Dispose(false)))
            {
                // Takes the first node whose Name equals the container id by ordinal string
                // comparison.
                var repository = nodesWrapper.Get().FirstOrDefault(container => container.Name == containerId);
                if (repository == null)
                    return false;

                using (var node = new ManagedObjectNode2(repository, false))
                {
                    var confHelper = new ConfigurationHelper();
                    containerName = confHelper.GetManagedObjectName(node);
                    return true;
                }
            }
        }

        /// <summary>
        /// A new filter is made for each provider and excludes three event ids, two of which also
        /// appear in CustomExcludeEvents.
        /// </summary>
        private static ExcludeEventsFilter CreateContainerFilter()
        {
            var filter = new ExcludeEventsFilter();
            filter.NotReportedEvents.Add(1121);
            filter.NotReportedEvents.Add(2013);
            filter.NotReportedEvents.Add(2012);
            return filter;
        }
    }
}
