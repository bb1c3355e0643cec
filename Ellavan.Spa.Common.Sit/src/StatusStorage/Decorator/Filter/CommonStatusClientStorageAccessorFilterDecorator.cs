/*
 * Wraps an ICommonStatus so that errors and warnings are dropped when the
 * IStateInTimeLogEventFilter marks them as filtered, while every other call passes straight
 * through. Container and item statuses are returned inside their own filter decorators. Each is
 * paired with the matching filter from the same top-level filter, so suppression also applies to
 * statuses reached through this object. The filter is consulted on each add, so a change in the
 * filtered set affects later calls without rebuilding the decorator.
 */
using System;
using System.Collections.Generic;

using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Decorator.Filter
{
    internal class CommonStatusClientStorageAccessorFilterDecorator : ICommonStatus, IStatusClient
    {
        private readonly ICommonStatus commonStatus;

        private readonly IStateInTimeLogEventFilter filter;

        public CommonStatusClientStorageAccessorFilterDecorator(ICommonStatus commonStatus, IStateInTimeLogEventFilter filter)
        {
            this.commonStatus = commonStatus;
            this.filter = filter;
        }

        /// <summary>
        /// Clearing is never filtered; it always reaches the wrapped status.
        /// </summary>
        public void Clear(string type)
        {
            this.commonStatus.Clear(type);
        }

        public void AddError(string message)
        {
            // When the message is filtered it is silently discarded, and the caller gets no
            // signal.
            if (!this.filter.IsErrorFiltered())
            {
                this.commonStatus.AddError(message);
            }
        }

        public void AddWarning(string message)
        {
            if (!this.filter.IsWarningFiltered())
            {
                this.commonStatus.AddWarning(message);
            }
        }

        public void AddError(string context, string errorMessage)
        {
            if (!this.filter.IsErrorFiltered())
            {
                this.commonStatus.AddError(context, errorMessage);
            }
        }
        public void AddWarning(string context, string warningMessage)
        {
            if (!this.filter.IsWarningFiltered())
            {
                this.commonStatus.AddWarning(context, warningMessage);
            }
        }

        public void SetAvailableContainers(IDictionary<Guid, IEnumerable<HostItemKey>> hosts)
        {
            this.commonStatus.SetAvailableContainers(hosts);
        }

        public IContainerStatus GetContainerStatus(Guid hostId)
        {
            // A new wrapper is built on every call, pairing the inner container status with the
            // container filter for the same hostId.
            return new StatusClientStorageAccessorContainerStatusFilterDecorator(this.commonStatus.GetContainerStatus(hostId), this.filter.GetContainerLogEventFilter(hostId));
        }

        public IItemStatus GetItemStatus(HostItemKey hostItem)
        {
            return new StatusClientStorageAccessorItemStatusFilterDecorator(this.commonStatus.GetItemStatus(hostItem), this.filter.GetItemLogEventFilter(hostItem));
        }

        public void AddZeroSessionImportSucceeded(Guid workItemId, IEnumerable<HostItemKey> items)
        {
            // Success records bypass the filter entirely; only errors and warnings are subject to
            // it.
            this.commonStatus.AddZeroSessionImportSucceeded(workItemId, items);
        }

        public void AddHistoricalSessionImportSucceeded(Guid workItemId, IEnumerable<HostItemKey> items, DateTime timestamp)
        {
            this.commonStatus.AddHistoricalSessionImportSucceeded(workItemId, items, timestamp);
        }
    }
}
