/*
 * Relays failures from the expired zero-session snapshot removal service to several ILog
 * components while exposing a single ILog. Callers need not know how many logs receive each event.
 */
using System;

using Ellavan.Common.Sit.Sessions.Session.Zero;

namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveExpiredSnapshotsFromZeroSessionService;
    internal class RemoveExpiredSnapshotsFromZeroSessionServiceLogCompositor :
        OperationServiceCoreLogCompositorBase<ILog>, ILog
    {
        public RemoveExpiredSnapshotsFromZeroSessionServiceLogCompositor(params ILog[] components)
            : base(components)
        {
        }

        /// <summary>
        /// No filtering or transformation happens here; the snapshot key and exception reach the
        /// components exactly as the service supplied them.
        /// </summary>
        public void RemoveExpiredZeroSessionSnapshotFailed(ZeroSessionSnapshotKey snapshotKey, Exception exception)
        {
            this.ExecuteActionForAllComponents(l =>
                l.RemoveExpiredZeroSessionSnapshotFailed(snapshotKey, exception));
        }
    }
}
