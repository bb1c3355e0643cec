/*
 * Fans log events from the service that removes deleted-item snapshots out to several ILog
 * components. The service sees one ILog, while each supplied log receives the same snapshot key
 * and exception.
 */
using System;

using Ellavan.Common.Sit.Sessions.Session.Zero;

namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDeletedItemsSnapshotsFromZeroSessionService;
    internal class RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogCompositor :
        OperationServiceCoreLogCompositorBase<ILog>, ILog
    {
        public RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogCompositor(params ILog[] components)
            : base(components)
        {
        }

        /// <summary>
        /// Hands the base helper a lambda that forwards the key and exception unchanged to a
        /// component's matching method.
        /// </summary>
        public void RemoveDeletedItemSnapshotFailed(ZeroSessionSnapshotKey snapshotKey, Exception exception)
        {
            this.ExecuteActionForAllComponents(l => l.RemoveDeletedItemSnapshotFailed(snapshotKey, exception));
        }
    }
}
