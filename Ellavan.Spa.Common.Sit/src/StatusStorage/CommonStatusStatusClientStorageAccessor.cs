/*
 * Keeps stored status records for a common scope, its containers and their items, and sends errors
 * and warnings to matching log writers. The outer accessor reads and writes the whole
 * CommonStatus. GetContainerStatus and GetItemStatus wrap that same storage accessor in adapters,
 * so each nested accessor reads and writes only one container's or one item's part of it. The
 * nested accessors keep a reference to the outer one and use its log event factory and its
 * container and item log policies. Each log record therefore goes to the common writer, a
 * per-container writer or a per-item writer.
 */
namespace Ellavan.Spa.Common.Sit.StatusStorage
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ellavan.Spa.Common.Core;
    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.Core.Logging;
    using Ellavan.Spa.Common.Data;
    using Ellavan.Spa.Common.Sit.StatusStorage.Adapter;
    using Ellavan.Spa.Common.Sit.StatusStorage.Entity;

    internal class CommonStatusStatusClientStorageAccessor : StatusClientStorageAccessor<CommonStatus>, ICommonStatus
    {
        /// <summary>
        /// Builds the log events. The nested accessors share it by reaching it through their
        /// commonClient reference.
        /// </summary>
        private readonly IStateInTimeLogEventFactory logEventFactory;
        private readonly IDataSetWriter<LogEventInfo> commonLogWriter;
        /// <summary>
        /// Yields a log writer for a container id string. Create is called again for each record,
        /// so this class caches no writer.
        /// </summary>
        private readonly IContextCreationPolicy<IDataSetWriter<LogEventInfo>, string> containerLogPolicy;
        /// <summary>
        /// Works like containerLogPolicy but is keyed by HostItemKey. It is also used with keys
        /// built from a container id and an account name when the caller gives no key.
        /// </summary>
        private readonly IContextCreationPolicy<IDataSetWriter<LogEventInfo>, HostItemKey> itemLogPolicy;

        public CommonStatusStatusClientStorageAccessor(
            IStorageAccessor<CommonStatus> storageAccessor,
            TimeSpan throttlingPeriod,
            IStateInTimeLogEventFactory logEventFactory,
            IDataSetWriter<LogEventInfo> commonLogWriter,
            IContextCreationPolicy<IDataSetWriter<LogEventInfo>, string> containerLogPolicy,
            IContextCreationPolicy<IDataSetWriter<LogEventInfo>, HostItemKey> itemLogPolicy)
            : base(storageAccessor, throttlingPeriod)
        {
            this.logEventFactory = Throw.IfNullElseReturn(logEventFactory, nameof(logEventFactory));
            this.commonLogWriter = Throw.IfNullElseReturn(commonLogWriter, nameof(commonLogWriter));
            this.containerLogPolicy = Throw.IfNullElseReturn(containerLogPolicy, nameof(containerLogPolicy));
            this.itemLogPolicy = Throw.IfNullElseReturn(itemLogPolicy, nameof(itemLogPolicy));
        }

        /// <summary>
        /// Errors raised at the common level go to the single common log writer, not to a
        /// per-container or per-item one.
        /// </summary>
        protected override void PassErrorToLogCore(string text)
        {
            this.commonLogWriter.AppendRecord(this.logEventFactory.GetCommonError(text));
        }

        protected override void PassWarningToLogCore(string text)
        {
            this.commonLogWriter.AppendRecord(this.logEventFactory.GetCommonWarning(text));
        }

        /// <summary>
        /// Brings the stored containers and their items in line with the given map, whose keys are
        /// container ids and whose values are the current item keys of each container.
        /// </summary>
        public void SetAvailableContainers(IDictionary<Guid, IEnumerable<HostItemKey>> actualContainersItems)
        {
            // A missing stored status starts from an empty one, so the first call builds the whole
            // tree. The result is saved only once, by the Set at the end.
            CommonStatus status = this.storageAccessor.Get() ?? new CommonStatus();

            // Container keys are stored as strings, so Guids are compared through ToString. For
            // example, stored {A, B} with input {B, C} removes A, adds C with an empty
            // ContainerStatus, and keeps B with its existing items.
            List<string> actualContainers = actualContainersItems.Select(x => x.Key.ToString()).ToList();

            // Remove stale containers
            foreach (var containerStatus in status.ContainerStatuses.Where(x => !actualContainers.Contains(x.Key)).ToList())
            {
                // The ToList above takes a snapshot of the matches, so this removal does not
                // change the collection being enumerated.
                status.ContainerStatuses.Remove(containerStatus);
            }

            // Add new containers
            foreach (var containerId in actualContainers.Where(x => !status.ContainerStatuses.Any(y => y.Key == x)).ToList())
            {
                status.ContainerStatuses.Add(new SerializableKeyValuePair<string, ContainerStatus>(containerId, new ContainerStatus()));
            }

            foreach (KeyValuePair<Guid, IEnumerable<HostItemKey>> containersItem in actualContainersItems)
            {
                // The key is looked up again as a string. Containers added just above are found
                // here too, so their items are filled in during the same pass.
                var containerStatus = status.ContainerStatuses.FirstOrDefault(x => x.Key == containersItem.Key.ToString())?.Value;
                var itemStatuses = containerStatus?.ItemStatuses;

                // A container whose ItemStatuses is null gets no item entries and has no items
                // reconciled.
                if (itemStatuses != null)
                {
                    // Remove stale items
                    foreach (var itemStatus in itemStatuses.Where(x => !containersItem.Value.Contains(x.Key)).ToList())
                    {
                        itemStatuses.Remove(itemStatus);
                    }

                    // Add new items
                    foreach (var item in containersItem.Value.Where(x => !itemStatuses.Any(y => y.Key.Equals(x))).ToList())
                    {
                        // Item matching uses HostItemKey equality both here and in the Contains
                        // above, so the result depends on how HostItemKey defines Equals.
                        itemStatuses.Add(new SerializableKeyValuePair<HostItemKey, ItemStatus>(item, new ItemStatus()));
                    }
                }
            }

            // All removals and additions are written back in one Set. Nothing is saved if an
            // exception is thrown earlier in the method.
            this.storageAccessor.Set(status);
        }

        /// <summary>
        /// Each call builds a new adapter and a new accessor over the same underlying storage
        /// accessor and throttling period, scoped to the container's string key.
        /// </summary>
        public IContainerStatus GetContainerStatus(Guid containerId)
        {
            ContainerStatusStorageAccessorAdapter adapter = new ContainerStatusStorageAccessorAdapter(this.storageAccessor, containerId.ToString());
            return new ContainerStatusStatusClientStorageAccessor(adapter, this, this.throttlingPeriod, containerId.ToString());
        }

        /// <summary>
        /// The item adapter sits on top of a container adapter found through the key's ContainerId.
        /// An item is therefore reached as container, then item, inside the one stored
        /// CommonStatus.
        /// </summary>
        public IItemStatus GetItemStatus(HostItemKey hostItemKey)
        {
            var adapter = new ItemStatusStorageAccessorAdapter(
                new ContainerStatusStorageAccessorAdapter(this.storageAccessor, hostItemKey.ContainerId),
                hostItemKey);
            return new ItemStatusStatusClientStorageAccessor(
                adapter,
                this,
                this.throttlingPeriod,
                hostItemKey);
        }

        /// <summary>
        /// Clears the ZeroSessionImportError entry on the container first, then on each listed
        /// item. Every one of these calls goes through a newly built accessor.
        /// </summary>
        public void AddZeroSessionImportSucceeded(Guid containerId, IEnumerable<HostItemKey> hostItemKeys)
        {
            this.GetContainerStatus(containerId).Clear(CommonStatusEntityPropery.ZeroSessionImportError);
            foreach (var itemKey in hostItemKeys)
            {
                this.GetItemStatus(itemKey).Clear(CommonStatusEntityPropery.ZeroSessionImportError);
            }
        }

        public void AddHistoricalSessionImportSucceeded(
                    Guid containerId,
                    IEnumerable<HostItemKey> hostItemKeys,
                    DateTime lastImportEnd)
        {
        }

        /// <summary>
        /// Gives status access for one item. Its log writes go to the writer that the outer
        /// itemLogPolicy creates for itemKey.
        /// </summary>
        private class ItemStatusStatusClientStorageAccessor : StatusClientStorageAccessor<ItemStatus>, IItemStatus
        {
            private readonly CommonStatusStatusClientStorageAccessor commonClient;
            private readonly HostItemKey itemKey;

            public ItemStatusStatusClientStorageAccessor(
                IStorageAccessor<ItemStatus> storageAccessor,
                CommonStatusStatusClientStorageAccessor commonClient,
                TimeSpan throttlingPeriod,
                HostItemKey itemKey)
                : base(storageAccessor, throttlingPeriod)
            {
                this.commonClient = commonClient;
                this.itemKey = itemKey;
            }

            /// <summary>
            /// Errors at item level go to this item's own log writer, which is fetched through the
            /// policy on every call.
            /// </summary>
            protected override void PassErrorToLogCore(string text)
            {
                this.commonClient.itemLogPolicy.Create(this.itemKey).AppendRecord(this.commonClient.logEventFactory.GetItemError(text));
            }

            protected override void PassWarningToLogCore(string text)
            {
                this.commonClient.itemLogPolicy.Create(this.itemKey).AppendRecord(this.commonClient.logEventFactory.GetItemWarning(text));
            }

            /// <summary>
            /// Logs the message to the item log, then records a CollectErrors entry through the
            /// base AddError, which gets only the key and not the message.
            /// </summary>
            public void AddCollectError(string errorMessage)
            {
                this.commonClient.itemLogPolicy.Create(this.itemKey).AppendRecord(this.commonClient.logEventFactory.GetItemCollectError(errorMessage));
                this.AddError(CommonStatusEntityPropery.CollectErrors);
            }

            /// <summary>
            /// Works like AddCollectError but uses the collect-failed log event. Both methods
            /// record under CollectErrors.
            /// </summary>
            public void AddCollectFailed(string errorMessage)
            {
                this.commonClient.itemLogPolicy.Create(this.itemKey).AppendRecord(this.commonClient.logEventFactory.GetItemCollectFailed(errorMessage));
                this.AddError(CommonStatusEntityPropery.CollectErrors);
            }

            /// <summary>
            /// Replaces whatever is under IsCollectFinished with one entry stamped with the current
            /// UTC time at level None. It creates the ItemStatus and the list when they are
            /// missing. Repeated calls keep only the latest time.
            /// </summary>
            public void AddCollectFinished()
            {
                var status = this.storageAccessor.Get() ?? new ItemStatus();
                List<StatusState> collectCompletionStatuses;
                status.Statuses.TryGetValue(CommonStatusEntityPropery.IsCollectFinished, out collectCompletionStatuses);
                if (collectCompletionStatuses == null)
                {
                    collectCompletionStatuses = new List<StatusState>();
                    status.Statuses.Add(CommonStatusEntityPropery.IsCollectFinished, collectCompletionStatuses);
                }

                collectCompletionStatuses.Clear();
                collectCompletionStatuses.Add(new StatusState(null, DateTime.UtcNow, StatusLevel.None));
                this.storageAccessor.Set(status);
            }

            /// <summary>
            /// Only the presence of the IsCollectFinished key counts, not the entries in it, so an
            /// empty list still reads as finished. A missing stored status reads as not finished.
            /// </summary>
            public bool IsCollectFinished()
            {
                ItemStatus status = this.storageAccessor.Get();

                return status != null && status.Statuses.TryGetValue(CommonStatusEntityPropery.IsCollectFinished, out _);
            }

            /// <summary>
            /// Only writes to the log. Unlike the error methods, it adds no status entry.
            /// </summary>
            public void AddCollectWarning(string warningMessage)
            {
                this.commonClient.itemLogPolicy.Create(this.itemKey).AppendRecord(this.commonClient.logEventFactory.GetItemCollectWarning(warningMessage));
            }

            /// <summary>
            /// Removes Fatal and Failed entries from CollectErrors and saves the result. Nothing is
            /// saved when no status or no such list is stored.
            /// </summary>
            public void ClearCollectErrors()
            {
                var status = this.storageAccessor.Get();
                if (status != null)
                {
                    List<StatusState> collectErrors;
                    if (status.Statuses.TryGetValue(CommonStatusEntityPropery.CollectErrors, out collectErrors))
                    {
                        collectErrors.RemoveAll(x => x.Level == StatusLevel.Fatal || x.Level == StatusLevel.Failed);
                        this.storageAccessor.Set(status);
                    }
                }
            }

            public void ClearCollectWarnings()
            {
                var status = this.storageAccessor.Get();
                if (status != null)
                {
                    List<StatusState> collectWarnings;
                    // Warnings are looked up under CollectErrors, the same list that
                    // ClearCollectErrors edits. The two methods remove different levels from that
                    // one list.
                    if (status.Statuses.TryGetValue(CommonStatusEntityPropery.CollectErrors, out collectWarnings))
                    {
                        collectWarnings.RemoveAll(x => x.Level == StatusLevel.Warning);
                        this.storageAccessor.Set(status);
                    }
                }
            }
        }

        /// <summary>
        /// Gives status access for one container, keyed by its string id. Logs go to the writer
        /// that the outer containerLogPolicy creates for that id.
        /// </summary>
        private class ContainerStatusStatusClientStorageAccessor : StatusClientStorageAccessor<ContainerStatus>, IContainerStatus
        {
            private readonly CommonStatusStatusClientStorageAccessor commonClient;
            private readonly string containerId;

            public ContainerStatusStatusClientStorageAccessor(
                IStorageAccessor<ContainerStatus> storageAccessor,
                CommonStatusStatusClientStorageAccessor commonClient,
                TimeSpan throttlingPeriod,
                string containerId)
                : base(
                    storageAccessor,
                    throttlingPeriod)
            {
                this.commonClient = commonClient;
                this.containerId = containerId;
            }

            protected override void PassErrorToLogCore(string text)
            {
                this.commonClient.containerLogPolicy.Create(this.containerId).AppendRecord(this.commonClient.logEventFactory.GetContainerError(text));
            }

            protected override void PassWarningToLogCore(string text)
            {
                this.commonClient.containerLogPolicy.Create(this.containerId).AppendRecord(this.commonClient.logEventFactory.GetContainerWarning(text));
            }

            /// <summary>
            /// Stores a ZeroSessionImportError carrying the exception's message through the base
            /// AddError. Message is read directly, so a null exception throws here.
            /// </summary>
            public void AddZeroSessionImportContainerFailed(Exception exception)
            {
                this.AddError(CommonStatusEntityPropery.ZeroSessionImportError, exception.Message);
            }

            /// <summary>
            /// Only writes a log record with lastImportEnd and the message. No stored status
            /// changes.
            /// </summary>
            public void AddHistoricalSessionImportContainerFailed(Exception exception, DateTime lastImportEnd)
            {
                // Exceptions of this type produce no container log record at all.
                if (exception is Ellavan.Common.SitLib.Upload.Importer.SitSessionImportFailureException)
                {
                    return;
                }

                this.commonClient.containerLogPolicy.Create(this.containerId).AppendRecord(this.commonClient.logEventFactory.GetContainerImportHistoricalSessionError(lastImportEnd, exception.Message));
            }

            /// <summary>
            /// With no key, a key is built from this container's id and the account name, and the
            /// error is only logged to that item's writer. With a key, the error is stored on that
            /// item's status under ZeroSessionImportError through IStatusClient.AddError.
            /// </summary>
            public void AddZeroSessionImportItemFailed(Exception exception, string aAccountName, HostItemKey aHostItemKey)
            {
                if (aHostItemKey == null)
                {
                    var newItemKey = new HostItemKey { ContainerId = this.containerId, ItemValue = aAccountName };
                    this.commonClient.itemLogPolicy.Create(newItemKey).AppendRecord(this.commonClient.logEventFactory.GetItemError(exception.Message));
                }
                else
                {
                    ((IStatusClient)this.commonClient.GetItemStatus(aHostItemKey)).AddError(CommonStatusEntityPropery.ZeroSessionImportError, exception.Message);
                }
            }

            /// <summary>
            /// Mirrors AddZeroSessionImportItemFailed at warning level. The stored warning also
            /// goes under the ZeroSessionImportError key.
            /// </summary>
            public void AddZeroSessionImportItemWarning(Exception exception, string aAccountName, HostItemKey aHostItemKey)
            {
                if (aHostItemKey == null)
                {
                    var newItemKey = new HostItemKey { ContainerId = this.containerId, ItemValue = aAccountName };
                    this.commonClient.itemLogPolicy.Create(newItemKey).AppendRecord(this.commonClient.logEventFactory.GetItemWarning(exception.Message));
                }
                else
                {
                    ((IStatusClient)this.commonClient.GetItemStatus(aHostItemKey)).AddWarning(CommonStatusEntityPropery.ZeroSessionImportError, exception.Message);
                }
            }

            /// <summary>
            /// Only writes to the log. A missing key is replaced by one built from the container id
            /// and the account name, and no item status is changed.
            /// </summary>
            public void AddHistoricalSessionImportItemFailed(Exception exception, string accountName, HostItemKey hostItemKey, DateTime lastImportEnd)
            {
                hostItemKey = hostItemKey ?? new HostItemKey { ContainerId = this.containerId, ItemValue = accountName };
                this.commonClient.itemLogPolicy.Create(hostItemKey).AppendRecord(this.commonClient.logEventFactory.GetItemImportHistoricalSessionError(lastImportEnd, exception.Message));
            }

            /// <summary>
            /// The warning counterpart of AddHistoricalSessionImportItemFailed, with the same key
            /// fallback and no status change.
            /// </summary>
            public void AddHistoricalSessionImportItemWarning(Exception exception, string accountName, HostItemKey hostItemKey, DateTime lastImportEnd)
            {
                hostItemKey = hostItemKey ?? new HostItemKey { ContainerId = this.containerId, ItemValue = accountName };
                this.commonClient.itemLogPolicy.Create(hostItemKey).AppendRecord(this.commonClient.logEventFactory.GetItemImportHistoricalSessionWarning(lastImportEnd, exception.Message));
            }
        }
    }
}
