/*
 * Container-level service manager contract. Scheduling a whole collect, one item named by a
 * string, or the failed items each takes an IStatusRegistrator for progress, as do snapshot checks
 * and configuration updates; Stop takes nothing. Events report per item: collect start, finish,
 * failure and cancellation, items added and removed, snapshots available and status level changes.
 */
using System;
using Ellavan.Spa.Common.Sit.Collect;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Sit.Container.SitServiceManager
{
    internal interface ISitServiceManager
    {
        event EventHandler<HostItemKeyEventArgs> CollectStartedOnItem;
        event EventHandler<HostItemKeyEventArgs> CollectFinishedOnItem;
        event EventHandler<HostItemKeyEventArgs> CollectFailedOnItem;
        event EventHandler<HostItemKeyEventArgs> CollectCancelledOnItem;
        event EventHandler<HostItemKeyEventArgs> ItemAdded;
        event EventHandler<HostItemKeyEventArgs> ItemRemoved;
        /// <summary>
        /// Unlike the item events above, passes HostItemSnapshotEventArgs rather than
        /// HostItemKeyEventArgs.
        /// </summary>
        event EventHandler<HostItemSnapshotEventArgs> SnapshotsAvailable;
        event EventHandler<HostItemCollectStatusLevelEventArgs> CollectStatusLevelChangedOnItem;

        void ScheduleCollect(IStatusRegistrator hostProgressUpdate);
        void ScheduleCollectItem(IStatusRegistrator progress, string item);
        void ScheduleCollectFailedItems(IStatusRegistrator progress);
        void Stop();
        void CheckAvailableSnapshots(IStatusRegistrator progressUpdate);
        void UpdateConfiguration(ContainerConfiguration configuration, IStatusRegistrator progressUpdate);
    }
}
