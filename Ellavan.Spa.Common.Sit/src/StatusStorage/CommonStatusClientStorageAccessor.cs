/*
 * Keeps a stored CommonStatus, which holds per-container and per-item operation statuses, in step
 * with the known containers and items. It also routes errors and warnings into that status and
 * into log writers at common, container or item level. The outer accessor reads and writes the
 * whole status. GetContainerStatus and GetItemStatus return nested accessors whose adapters narrow
 * the same storage to one container entry, or to one item entry inside it. The nested accessors
 * keep a reference to the outer one and borrow its event factory and writer factories, so all log
 * records come from the one shared event factory. Each status change follows a read, modify and
 * write-back pattern on the stored object.
 */
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.StatusStorage.Adapter;
using Ellavan.Spa.Common.Sit.StatusStorage.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Common.Sit.StatusStorage
{
    /// <summary>
    /// Top-level status accessor: the throttling period passed to the base is handed unchanged to
    /// every nested accessor it creates.
    /// </summary>
    internal class CommonStatusClientStorageAccessor : StatusClientStorageAccessor<CommonStatus>, ICommonStatus
    {
        /// <summary>
        /// Builds every log event, for the common, container and item levels alike, including those
        /// raised by the nested accessors.
        /// </summary>
        private readonly IStateInTimeLogEventFactory _logEventFactory;
        /// <summary>
        /// Receives common-level errors and warnings that are not tied to a container or an item.
        /// </summary>
        private readonly IDataSetWriter<LogEventInfo> _parentDataSetWriter;
        /// <summary>
        /// Yields a writer per container, keyed by the container id string as produced by
        /// Guid.ToString().
        /// </summary>
        private readonly IContextCreationPolicy<IDataSetWriter<LogEventInfo>, string> _containerDataSetWriterFactory;
        /// <summary>
        /// Yields a writer per item, keyed by its HostItemKey; also used for items known only by
        /// container id and value.
        /// </summary>
        private readonly IContextCreationPolicy<IDataSetWriter<LogEventInfo>, HostItemKey> _itemDataSetWriterFactory;

        public CommonStatusClientStorageAccessor(IStorageAccessor<CommonStatus> storageAccessor, TimeSpan throttlingPeriod,
            IStateInTimeLogEventFactory logEventFactory, IDataSetWriter<LogEventInfo> parentDataSetWriter,
            IContextCreationPolicy<IDataSetWriter<LogEventInfo>, string> containerDataSetWriterFactory, IContextCreationPolicy<IDataSetWriter<LogEventInfo>, HostItemKey> itemDataSetWriterFactory)
            : base(storageAccessor, throttlingPeriod)
        {
            // The outer constructor rejects null dependencies here; the nested accessors rely on
            // these fields and do not check their own arguments.
            this._logEventFactory = Throw.IfNullElseReturn(logEventFactory, nameof(logEventFactory));
            this._parentDataSetWriter = Throw.IfNullElseReturn(parentDataSetWriter, nameof(parentDataSetWriter));
            this._containerDataSetWriterFactory = Throw.IfNullElseReturn(containerDataSetWriterFactory, nameof(containerDataSetWriterFactory));
            this._itemDataSetWriterFactory = Throw.IfNullElseReturn(itemDataSetWriterFactory, nameof(itemDataSetWriterFactory));
        }

        protected override void PassErrorToLogCore(string message)
        {
            // Common-level messages go straight to the parent writer, with no per-container or
            // per-item routing.
            _parentDataSetWriter.AppendRecord(_logEventFactory.GetCommonError(message));
        }

        protected override void PassWarningToLogCore(string message)
        {
            _parentDataSetWriter.AppendRecord(_logEventFactory.GetCommonWarning(message));
        }

        // Lost from this class (ICommonStatus asks for it); the same reconciliation as in
        // CommonStatusStatusClientStorageAccessor: stale containers and items are dropped, new ones
        // added with empty statuses, the others kept, and the whole status is written back.
        public void SetAvailableContainers(IDictionary<Guid, IEnumerable<HostItemKey>> itemsByContainerMap)
        {
            // A missing stored status starts as an empty CommonStatus, so the first call creates
            // the whole structure.
            CommonStatus status = storageAccessor.Get() ?? new CommonStatus();
            // Container keys are stored as Guid.ToString() strings, so matching depends on the
            // same default "D" formatting being used everywhere, including GetContainerStatus.
            var actualContainers = itemsByContainerMap.Keys.Select(x => x.ToString()).ToList();
            status.ContainerStatuses.RemoveAll(x => !actualContainers.Contains(x.Key));
            // Only ids not yet present get a fresh, empty ContainerStatus; existing entries keep
            // their recorded statuses.
            foreach (var containerId in actualContainers.Where(x => !status.ContainerStatuses.Any(y => y.Key == x)))
            {
                status.ContainerStatuses.Add(new SerializableKeyValuePair<string, ContainerStatus>(containerId, new ContainerStatus()));
            }

            foreach (var containerItems in itemsByContainerMap)
            {
                // The lookup is null-conditional, so a container entry whose Value or ItemStatuses
                // is null is skipped instead of throwing.
                var itemStatuses = status.ContainerStatuses.FirstOrDefault(x => x.Key == containerItems.Key.ToString())?.Value?.ItemStatuses;
                if (itemStatuses != null)
                {
                    // Enumerable.Contains compares with HostItemKey's default equality comparer,
                    // so items that no longer appear under this container are dropped.
                    itemStatuses.RemoveAll(x => !containerItems.Value.Contains(x.Key));
                    // ToList fixes the set of new keys before itemStatuses is changed by the Add
                    // calls below.
                    foreach (var item in containerItems.Value.Where(x => !itemStatuses.Any(y => y.Key.Equals(x))).ToList())
                    {
                        itemStatuses.Add(new SerializableKeyValuePair<HostItemKey, ItemStatus>(item, new ItemStatus()));
                    }
                }
            }

            // The whole reconciled status is written back in one Set, including containers that
            // had no items to reconcile.
            storageAccessor.Set(status);
        }

        public IContainerStatus GetContainerStatus(Guid containerId)
        {
            // Each call builds a new accessor over an adapter that limits reads and writes to this
            // container's entry in the shared storage. Passing this lets its log calls use the
            // outer writer factories.
            return new ContainerStatusClientStorageAccessor(new ContainerStatusStorageAccessorAdapter(storageAccessor, containerId.ToString()), this, throttlingPeriod, containerId.ToString());
        }

        public IItemStatus GetItemStatus(HostItemKey hostItemKey)
        {
            // Items are reached through two adapters, container then item. The container adapter
            // takes hostItemKey.ContainerId directly, which is already a string, not the
            // containerId Guid used elsewhere.
            return new ItemStatusClientStorageAccessor(new ItemStatusStorageAccessorAdapter(new ContainerStatusStorageAccessorAdapter(storageAccessor, hostItemKey.ContainerId), hostItemKey), this, throttlingPeriod, hostItemKey);
        }

        public void AddZeroSessionImportSucceeded(Guid containerId, IEnumerable<HostItemKey> hostItemKeys)
        {
            var containerStatus = GetContainerStatus(containerId);
            // Item failures from AddZeroSessionImportItemFailed are recorded under this same
            // Container.ZeroSessionImport target. Clearing that target on the container and on
            // each item therefore removes the errors left by an earlier failed import.
            containerStatus.Clear(OperationTarget.Container.ZeroSessionImport);
            foreach (var hostItemKey in hostItemKeys)
            {
                var itemStatus = GetItemStatus(hostItemKey);
                itemStatus.Clear(OperationTarget.Container.ZeroSessionImport);
            }
        }

        public void AddHistoricalSessionImportSucceeded(Guid containerId, IEnumerable<HostItemKey> hostItemKeys, DateTime startDate)
        {
        }

        /// <summary>
        /// Item-level accessor: status entries are kept in this item's ItemStatus, and log records
        /// go to the writer that the parent's item factory gives for _hostItemKey.
        /// </summary>
        private sealed class ItemStatusClientStorageAccessor : StatusClientStorageAccessor<ItemStatus>, IItemStatus
        {
            private readonly CommonStatusClientStorageAccessor _parentStatusAccessor;
            private readonly HostItemKey _hostItemKey;

            public ItemStatusClientStorageAccessor(IStorageAccessor<ItemStatus> storageAccessor,
                CommonStatusClientStorageAccessor parentStatusAccessor, TimeSpan throttlingPeriod, HostItemKey hostItemKey)
                : base(storageAccessor, throttlingPeriod)
            {
                this._parentStatusAccessor = parentStatusAccessor;
                this._hostItemKey = hostItemKey;
            }

            protected override void PassErrorToLogCore(string message)
            {
                // The writer is requested from the factory on every message instead of being
                // stored in a field.
                _parentStatusAccessor._itemDataSetWriterFactory.Create(_hostItemKey).AppendRecord(_parentStatusAccessor._logEventFactory.GetItemError(message));
            }

            protected override void PassWarningToLogCore(string message)
            {
                _parentStatusAccessor._itemDataSetWriterFactory.Create(_hostItemKey).AppendRecord(_parentStatusAccessor._logEventFactory.GetItemWarning(message));
            }

            public void AddCollectError(string blocName)
            {
                // Logs the collect error for the named bloc, then records an error under
                // Item.Collect through the base AddError.
                _parentStatusAccessor._itemDataSetWriterFactory.Create(_hostItemKey).AppendRecord(_parentStatusAccessor._logEventFactory.GetItemCollectError(blocName));
                AddError(OperationTarget.Item.Collect);
            }

            public void AddCollectFailed(string blocName)
            {
                // Differs from AddCollectError only in the log event built; the stored status
                // entry is the same Item.Collect error.
                _parentStatusAccessor._itemDataSetWriterFactory.Create(_hostItemKey).AppendRecord(_parentStatusAccessor._logEventFactory.GetItemCollectFailed(blocName));
                AddError(OperationTarget.Item.Collect);
            }

            public void AddCollectFinished()
            {
                // The CollectFinished list is created if missing and then cleared. It therefore
                // always holds exactly one entry, the time of the latest call in UTC with level
                // None.
                var state = storageAccessor.Get() ?? new ItemStatus();
                state.Statuses.TryGetValue(OperationTarget.Item.CollectFinished, out var operationEntries);
                if (operationEntries == null)
                {
                    operationEntries = new List<StatusState>();
                    state.Statuses.Add(OperationTarget.Item.CollectFinished, operationEntries);
                }
                operationEntries.Clear();
                operationEntries.Add(new StatusState(null, DateTime.UtcNow, StatusLevel.None));
                storageAccessor.Set(state);
            }

            public bool IsCollectFinished()
            {
                var status = storageAccessor.Get();
                // Returns true as soon as the CollectFinished key exists, whatever its entries; a
                // missing stored status gives false.
                return status != null && status.Statuses.TryGetValue(OperationTarget.Item.CollectFinished, out _);
            }

            public void AddCollectWarning(string blocName)
            {
                // Warnings are only logged; unlike errors, no entry is added to the stored status.
                _parentStatusAccessor._itemDataSetWriterFactory.Create(_hostItemKey).AppendRecord(_parentStatusAccessor._logEventFactory.GetItemCollectWarning(blocName));
            }

            public void ClearCollectErrors()
            {
                var status = storageAccessor.Get();

                if (status != null)
                {
                    if (status.Statuses.TryGetValue(OperationTarget.Item.Collect, out var operationEntries))
                    {
                        // Removes Fatal and Failed entries but leaves warnings. Nothing is written
                        // back when the status or the Collect list does not exist.
                        operationEntries.RemoveAll(x => x.Level == StatusLevel.Fatal || x.Level == StatusLevel.Failed);
                        storageAccessor.Set(status);
                    }
                }
            }

            public void ClearCollectWarnings()
            {
                var status = storageAccessor.Get();

                if (status != null)
                {
                    if (status.Statuses.TryGetValue(OperationTarget.Item.Collect, out var operationEntries))
                    {
                        // The counterpart of ClearCollectErrors: only Warning entries are removed,
                        // so errors recorded under Item.Collect stay in place.
                        operationEntries.RemoveAll(x => x.Level == StatusLevel.Warning);
                        storageAccessor.Set(status);
                    }
                }
            }
        }


        /// <summary>
        /// Container-level accessor: its log records go to the container writer keyed by
        /// _containerId, and item reports are passed on to item accessors from the parent.
        /// </summary>
        private sealed class ContainerStatusClientStorageAccessor : StatusClientStorageAccessor<ContainerStatus>, IContainerStatus
        {
            private readonly CommonStatusClientStorageAccessor _parentStatusAccessor;
            private readonly string _containerId;

            public ContainerStatusClientStorageAccessor(IStorageAccessor<ContainerStatus> storageAccessor,
                CommonStatusClientStorageAccessor parentStatusAccessor, TimeSpan throttlingPeriod, string containerId)
                : base(storageAccessor, throttlingPeriod)
            {
                this._parentStatusAccessor = parentStatusAccessor;
                this._containerId = containerId;
            }

            protected override void PassErrorToLogCore(string message)
            {
                _parentStatusAccessor._containerDataSetWriterFactory.Create(_containerId).AppendRecord(_parentStatusAccessor._logEventFactory.GetContainerError(message));
            }

            protected override void PassWarningToLogCore(string message)
            {
                _parentStatusAccessor._containerDataSetWriterFactory.Create(_containerId).AppendRecord(_parentStatusAccessor._logEventFactory.GetContainerWarning(message));
            }

            public void AddZeroSessionImportContainerFailed(Exception exception)
            {
                // Only the exception message is kept; the stack trace and the exception type are
                // not stored.
                base.AddError(OperationTarget.Container.ZeroSessionImport, exception.Message);
            }

            public void AddHistoricalSessionImportContainerFailed(Exception exception, DateTime startDate)
            {
                // A SitSessionImportFailureException produces no record here. Any other exception
                // is logged with the session start date, but no stored status entry is made.
                if (exception is Ellavan.Common.SitLib.Upload.Importer.SitSessionImportFailureException)
                    return;
                else
                    this._parentStatusAccessor._containerDataSetWriterFactory.Create(this._containerId).AppendRecord(this._parentStatusAccessor._logEventFactory.GetContainerImportHistoricalSessionError(startDate, exception.Message));
            }

            public void AddZeroSessionImportItemFailed(Exception exception, string itemValue, HostItemKey itemKey)
            {
                // Without an item key there is no stored item status to update. A temporary key
                // from this container id and the raw item value is used only to pick a writer, and
                // the error is logged without being recorded.
                if (itemKey == null)
                {
                    _parentStatusAccessor._itemDataSetWriterFactory.Create(new HostItemKey()
                    {
                        ContainerId = _containerId.ToString(),
                        ItemValue = itemValue
                    }).AppendRecord(_parentStatusAccessor._logEventFactory.GetItemError(exception.Message));
                    // Ends the method here, so the status-recording branch below runs only for a
                    // known key.
                    return;
                }

                ((IStatusClient)_parentStatusAccessor.GetItemStatus(itemKey)).AddError(OperationTarget.Container.ZeroSessionImport, exception.Message);
            }

            public void AddZeroSessionImportItemWarning(Exception exception, string itemValue, HostItemKey itemKey)
            {
                if (itemKey == null)
                {
                    _parentStatusAccessor._itemDataSetWriterFactory.Create(new HostItemKey()
                    {
                        ContainerId = _containerId.ToString(),
                        ItemValue = itemValue
                    }).AppendRecord(_parentStatusAccessor._logEventFactory.GetItemWarning(exception.Message));
                    // Same split as the failure case: an unknown key is only logged, and a known
                    // key gets a warning recorded under Container.ZeroSessionImport.
                    return;
                }

                ((IStatusClient)_parentStatusAccessor.GetItemStatus(itemKey)).AddWarning(OperationTarget.Container.ZeroSessionImport, exception.Message);
            }

            public void AddHistoricalSessionImportItemFailed(Exception exception, string itemValue, HostItemKey itemKey, DateTime startDate)
            {
                if (itemKey == null)
                {
                    // Unlike the zero-session methods, a missing key is replaced and then goes
                    // down the same path as a real one.
                    itemKey = new HostItemKey() { ContainerId = _containerId, ItemValue = itemValue };
                }

                // Historical-session item failures are logged with their start date only; they
                // never change the stored item status.
                _parentStatusAccessor._itemDataSetWriterFactory.Create(itemKey).AppendRecord(_parentStatusAccessor._logEventFactory.GetItemImportHistoricalSessionError(startDate, exception.Message));
            }

            public void AddHistoricalSessionImportItemWarning(Exception exception, string itemValue, HostItemKey itemKey, DateTime startDate)
            {
                if (itemKey == null)
                {
                    itemKey = new HostItemKey() { ContainerId = _containerId, ItemValue = itemValue };
                }

                // Mirrors the failure method: it writes a log record, and the item's stored status
                // is left as it was.
                _parentStatusAccessor._itemDataSetWriterFactory.Create(itemKey).AppendRecord(_parentStatusAccessor._logEventFactory.GetItemImportHistoricalSessionWarning(startDate, exception.Message));
            }
        }
    }
}
