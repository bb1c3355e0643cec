/*
 * Drops status writes whose kind a configurable set of ignored event log ids or per-container and
 * per-item filters marks as filtered. StateInTimeItemLogEventFilterProvider looks up one host
 * item's instance configuration and, once that instance is configured, loads the managed-object
 * configuration a single time and returns its excluded event log ids. StateInTimeLogEventFilter
 * tests that id set for two fixed ids and hands out container and item filters from context
 * providers. The two decorators wrap container and item status storage, ask their filter before
 * each Add call and silently skip the write when it answers true. Clear calls and the
 * collect-finished calls always reach the wrapped storage.
 */
using System;
using System.Collections.Generic;

using Common.Logging;

using Ellavan.AuditCore.Node.ZeroSession.Filter;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Decorator.Filter
{
    using EventIdSet = ICollection<int>;

    /// <summary>
    /// Yields the event log ids to ignore for the one host item fixed at construction. The answer
    /// depends on that item's instance configuration at the time of the call and on the
    /// managed-object configuration loaded on the first configured call.
    /// </summary>
    internal class StateInTimeItemLogEventFilterProvider : IProvider<EventIdSet>
    {
        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        private readonly HostItemKey hostItemKey;

        private readonly IProductInfo productInfo;

        private readonly IContextProvider<HostItemKey, InstanceConfiguration> instanceConfigurationProvider;

        private readonly ILockPolicy lockPolicy;

        /// <summary>
        /// Starts null and is filled at most once, by GetManagedObjectConfiguration; nothing resets
        /// it, so later Get calls reuse the first loaded value even when the instance configuration
        /// returned later differs.
        /// </summary>
        private IManagedObjectConfiguration managedObjectConfiguration;

        public StateInTimeItemLogEventFilterProvider(HostItemKey hostItemKey,
                                                                   IProductInfo productInfo,
                                                                   IContextProvider<HostItemKey, InstanceConfiguration> instanceConfigurationProvider,
                                                                   ILockPolicy lockPolicy)
        {
            this.hostItemKey = hostItemKey;
            this.productInfo = productInfo;
            this.instanceConfigurationProvider = instanceConfigurationProvider;
            this.lockPolicy = lockPolicy;
        }

        /// <summary>
        /// Every call asks the instance configuration provider again; only the managed-object
        /// configuration is cached, so an instance that stops being configured goes back to an
        /// empty set.
        /// </summary>
        public EventIdSet Get()
        {
            Logger.Debug(string.Format("Get ignored log ids for hostItemKey [{0}]", hostItemKey));
            var instanceConfiguration = this.instanceConfigurationProvider.Get(this.hostItemKey);
            // A missing instance configuration and an unconfigured one both mean nothing is
            // ignored; each such call returns a new empty HashSet, so callers never share that
            // set.
            if (instanceConfiguration == null)
            {
                return new HashSet<int>();
            }

            if (!instanceConfiguration.Configured)
            {
                return new HashSet<int>();
            }

            // Reached only for a configured instance; the excluded ids come from the cached
            // managed-object configuration.
            return this.GetManagedObjectConfiguration(instanceConfiguration).ExcludedEventLogIds;
        }

        private IManagedObjectConfiguration GetManagedObjectConfiguration(InstanceConfiguration instanceConfiguration)
        {
            if (this.managedObjectConfiguration == null)
            {
                // The instanceConfiguration passed on the first configured call decides the cached
                // result; the path comes from the product info and the lock policy is handed
                // straight to the load.
                this.managedObjectConfiguration = new ConfigurationManager(this.GetManagedObjectConfigurationPath()).GetManagedObjectConfigurationOmits(instanceConfiguration, this.lockPolicy);
            }

            return this.managedObjectConfiguration;
        }

        private string GetManagedObjectConfigurationPath()
        {
            return ProductConfigurationHelper.GetManagedObjectsConfigurationPath(this.productInfo);
        }
    }

    /// <summary>
    /// Top-level filter: it answers the general error and warning questions from the provider's id
    /// set and delegates container and item filter lookups to their context providers, keyed by
    /// container id and host item key.
    /// </summary>
    internal class StateInTimeLogEventFilter : IStateInTimeLogEventFilter
    {
        private readonly IProvider<EventIdSet> stateInTimeItemLogEvenFilter;

        private readonly IContextProvider<Guid, IStateInTimeContainerLogEventFilter> containerLogEventFilterProvider;

        private readonly IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> itemLogEventFilterProvider;

        public StateInTimeLogEventFilter(IProvider<EventIdSet> stateInTimeItemLogEvenFilter,
                                                       IContextProvider<Guid, IStateInTimeContainerLogEventFilter> containerLogEventFilterProvider,
                                                       IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> itemLogEventFilterProvider)
        {
            this.stateInTimeItemLogEvenFilter = stateInTimeItemLogEvenFilter;
            this.containerLogEventFilterProvider = containerLogEventFilterProvider;
            this.itemLogEventFilterProvider = itemLogEventFilterProvider;
        }

        public bool IsErrorFiltered()
        {
            // Each check calls Get again, so it reflects the current instance configuration; for
            // example, a provider returning {3125} makes IsErrorFiltered true and
            // IsWarningFiltered false, and an empty set makes both false.
            return this.stateInTimeItemLogEvenFilter.Get().Contains(3125);
        }

        public bool IsWarningFiltered()
        {
            return this.stateInTimeItemLogEvenFilter.Get().Contains(3126);
        }

        public IStateInTimeContainerLogEventFilter GetContainerLogEventFilter(Guid containerId)
        {
            // The filter for a container is whatever the context provider returns for that id; no
            // caching or null handling happens here.
            return this.containerLogEventFilterProvider.Get(containerId);
        }

        public IStateInTimeItemLogEventFilter GetItemLogEventFilter(HostItemKey hostItemKey)
        {
            return this.itemLogEventFilterProvider.Get(hostItemKey);
        }
    }

    /// <summary>
    /// Wraps container status storage; each Add call first asks the container filter and is
    /// forwarded only when that filter answers false.
    /// </summary>
    internal class StatusClientStorageAccessorContainerStatusFilterDecorator : IContainerStatus, IStatusClient
    {
        private readonly IContainerStatus clientStorageAccessor;

        private readonly IStateInTimeContainerLogEventFilter stateInTimeContainerLogEvenFilter;

        public StatusClientStorageAccessorContainerStatusFilterDecorator(IContainerStatus clientStorageAccessor,
                                                                                    IStateInTimeContainerLogEventFilter stateInTimeContainerLogEvenFilter)
        {
            this.clientStorageAccessor = clientStorageAccessor;
            this.stateInTimeContainerLogEvenFilter = stateInTimeContainerLogEvenFilter;
        }

        public void Clear(string clientId)
        {
            // Clear is never filtered, so stored statuses for a client can always be removed.
            this.clientStorageAccessor.Clear(clientId);
        }

        public void AddError(string clientId)
        {
            // A filtered call returns without writing and without any signal, so callers cannot
            // tell that the status was dropped.
            if (this.stateInTimeContainerLogEvenFilter.IsErrorFiltered())
            {
                return;
            }

            this.clientStorageAccessor.AddError(clientId);
        }

        public void AddWarning(string clientId)
        {
            if (this.stateInTimeContainerLogEvenFilter.IsWarningFiltered())
            {
                return;
            }

            this.clientStorageAccessor.AddWarning(clientId);
        }

        public void AddError(string clientId, string param)
        {
            if (this.stateInTimeContainerLogEvenFilter.IsErrorFiltered())
            {
                return;
            }

            this.clientStorageAccessor.AddError(clientId, param);
        }

        public void AddWarning(string clientId, string param)
        {
            if (this.stateInTimeContainerLogEvenFilter.IsWarningFiltered())
            {
                return;
            }

            this.clientStorageAccessor.AddWarning(clientId, param);
        }

        public void AddZeroSessionImportContainerFailed(Exception exception)
        {
            // Container-wide import failures are checked with no key; only the exception reaches
            // storage.
            if (this.stateInTimeContainerLogEvenFilter.IsZeroSessionImportFailedFiltered())
            {
                return;
            }

            this.clientStorageAccessor.AddZeroSessionImportContainerFailed(exception);
        }

        public void AddHistoricalSessionImportContainerFailed(Exception exception, DateTime dateTime)
        {
            if (this.stateInTimeContainerLogEvenFilter.IsImportHistoricalSessionFailedFiltered())
            {
                return;
            }

            this.clientStorageAccessor.AddHistoricalSessionImportContainerFailed(exception, dateTime);
        }

        public void AddZeroSessionImportItemFailed(Exception exception, string clientId, HostItemKey hostItemKey)
        {
            // Failures for a single item inside this container are checked through the container
            // filter by hostItemKey, not through an item-level filter.
            if (this.stateInTimeContainerLogEvenFilter.IsItemZeroSessionImportFailedFiltered(hostItemKey))
            {
                return;
            }

            this.clientStorageAccessor.AddZeroSessionImportItemFailed(exception, clientId, hostItemKey);
        }

        public void AddZeroSessionImportItemWarning(Exception exception, string clientId, HostItemKey hostItemKey)
        {
            if (this.stateInTimeContainerLogEvenFilter.IsItemZeroSessionImportWarningFiltered(hostItemKey))
            {
                return;
            }

            this.clientStorageAccessor.AddZeroSessionImportItemWarning(exception, clientId, hostItemKey);
        }

        /// <summary>
        /// The dateTime only travels to storage; the filter decision uses the host item key alone.
        /// </summary>
        public void AddHistoricalSessionImportItemFailed(Exception exception, string clientId, HostItemKey hostItemKey, DateTime dateTime)
        {
            if (this.stateInTimeContainerLogEvenFilter.IsItemHistoricalSessionImportFailedFiltered(hostItemKey))
            {
                return;
            }

            this.clientStorageAccessor.AddHistoricalSessionImportItemFailed(exception, clientId, hostItemKey, dateTime);
        }

        public void AddHistoricalSessionImportItemWarning(Exception exception, string clientId, HostItemKey hostItemKey, DateTime dateTime)
        {
            if (this.stateInTimeContainerLogEvenFilter.IsItemHistoricalSessionImportWarningFiltered(hostItemKey))
            {
                return;
            }

            this.clientStorageAccessor.AddHistoricalSessionImportItemWarning(exception, clientId, hostItemKey, dateTime);
        }
    }

    /// <summary>
    /// Wraps item status storage; each Add call is gated by the item filter in the same
    /// check-then-forward pattern as the container decorator.
    /// </summary>
    internal class StatusClientStorageAccessorItemStatusFilterDecorator : IItemStatus, IStatusClient
    {
        private readonly IStateInTimeItemLogEventFilter stateInTimeItemLogEvenFilter;

        private readonly IItemStatus clientStorageAccessor;

        public StatusClientStorageAccessorItemStatusFilterDecorator(IItemStatus clientStorageAccessor,
                                                                                  IStateInTimeItemLogEventFilter stateInTimeItemLogEvenFilter)
        {
            this.clientStorageAccessor = clientStorageAccessor;
            this.stateInTimeItemLogEvenFilter = stateInTimeItemLogEvenFilter;
        }

        public void Clear(string clientId)
        {
            this.clientStorageAccessor.Clear(clientId);
        }

        public void AddError(string clientId)
        {
            // Both AddError overloads share the same IsErrorFiltered check, with or without param.
            if (this.stateInTimeItemLogEvenFilter.IsErrorFiltered())
            {
                return;
            }

            this.clientStorageAccessor.AddError(clientId);
        }

        public void AddWarning(string clientId)
        {
            if (this.stateInTimeItemLogEvenFilter.IsWarningFiltered())
            {
                return;
            }

            this.clientStorageAccessor.AddWarning(clientId);
        }

        public void AddError(string clientId, string param)
        {
            if (this.stateInTimeItemLogEvenFilter.IsErrorFiltered())
            {
                return;
            }

            this.clientStorageAccessor.AddError(clientId, param);
        }

        public void AddWarning(string clientId, string param)
        {
            if (this.stateInTimeItemLogEvenFilter.IsWarningFiltered())
            {
                return;
            }

            this.clientStorageAccessor.AddWarning(clientId, param);
        }

        public void AddCollectError(string errorDetails)
        {
            // Collect errors, collect failures and collect warnings each have their own flag, so
            // one kind can be suppressed while the others are still stored.
            if (this.stateInTimeItemLogEvenFilter.IsCollectErrorFiltered())
            {
                return;
            }

            this.clientStorageAccessor.AddCollectError(errorDetails);
        }

        public void AddCollectFailed(string errorDetails)
        {
            if (this.stateInTimeItemLogEvenFilter.IsCollectFailedFiltered())
            {
                return;
            }

            this.clientStorageAccessor.AddCollectFailed(errorDetails);
        }

        public void AddCollectWarning(string warningDetails)
        {
            if (this.stateInTimeItemLogEvenFilter.IsCollectWarningFiltered())
            {
                return;
            }

            this.clientStorageAccessor.AddCollectWarning(warningDetails);
        }

        public void AddCollectFinished()
        {
            // The finish marker is never filtered, so IsCollectFinished reports true after
            // AddCollectFinished whatever the filter settings are.
            this.clientStorageAccessor.AddCollectFinished();
        }

        public bool IsCollectFinished()
        {
            return this.clientStorageAccessor.IsCollectFinished();
        }

        public void ClearCollectErrors()
        {
            // Clearing collect errors and warnings always reaches storage, even for kinds whose
            // Add calls are being filtered.
            this.clientStorageAccessor.ClearCollectErrors();
        }

        public void ClearCollectWarnings()
        {
            this.clientStorageAccessor.ClearCollectWarnings();
        }
    }

    /// <summary>
    /// Root filter contract: two general checks plus lookups for the container and item filters.
    /// </summary>
    internal interface IStateInTimeLogEventFilter
    {
        bool IsErrorFiltered();

        bool IsWarningFiltered();

        IStateInTimeContainerLogEventFilter GetContainerLogEventFilter(Guid containerId);

        IStateInTimeItemLogEventFilter GetItemLogEventFilter(HostItemKey key);
    }

    /// <summary>
    /// Container-scoped checks take no arguments, while checks for individual items inside the
    /// container take the host item's key.
    /// </summary>
    internal interface IStateInTimeContainerLogEventFilter
    {
        bool IsErrorFiltered();

        bool IsWarningFiltered();

        bool IsImportHistoricalSessionFailedFiltered();

        bool IsZeroSessionImportFailedFiltered();

        bool IsItemZeroSessionImportFailedFiltered(HostItemKey hostItemKey);

        bool IsItemZeroSessionImportWarningFiltered(HostItemKey hostItemKey);

        bool IsItemHistoricalSessionImportFailedFiltered(HostItemKey hostItemKey);

        bool IsItemHistoricalSessionImportWarningFiltered(HostItemKey hostItemKey);
    }

    /// <summary>
    /// Item-scoped checks take no key because each instance already belongs to one host item, as
    /// returned by GetItemLogEventFilter.
    /// </summary>
    internal interface IStateInTimeItemLogEventFilter
    {
        bool IsErrorFiltered();
        bool IsWarningFiltered();
        bool IsCollectErrorFiltered();
        bool IsCollectFailedFiltered();
        bool IsCollectWarningFiltered();
        bool IsHistoricalSessionImportFailedFiltered();
        bool IsHistoricalSessionImportWarningFiltered();
        bool IsZeroSessionImportFailedFiltered();
        bool IsZeroSessionImportWarningFiltered();
    }
}
