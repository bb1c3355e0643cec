/*
 * HostTask lists the host's background operations; the manager interface extends
 * IBackgroundTaskManager with collecting failed items per container Guid and collecting one item.
 */
using System;
using Ellavan.Spa.Common.Core.Tasks;

namespace Ellavan.Spa.Sit.Host
{
    internal enum HostTask
    {
        Refresh,
        Synchronize,
        CleanCaches,
        CleanLocalStorage,
        Stop,
        CollectFailedItems,
        Collect
    }

    public interface IHostBackgroundTaskManager : IBackgroundTaskManager
    {
        void CollectFailedItems(Guid container);
        void CollectSit(string containerId, string itemValue);
    }
}
