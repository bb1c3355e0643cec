/*
 * Combines several ILog components of the duplicated-snapshot removal service behind one ILog. The
 * service reports a failed removal once, and the base helper relays it to the supplied logs.
 */
using System;

using Ellavan.Common.Sit.Sessions.Session.Zero;

namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDublicatedSnapshotsFromZeroSessionOperationService;
    internal class RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogCompositor :
        OperationServiceCoreLogCompositorBase<ILog>, ILog
    {
        public RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogCompositor(params ILog[] components)
            : base(components)
        {
        }

        /// <summary>
        /// Passes the snapshot key and exception on unchanged to each component's handler; nothing
        /// is filtered or rewritten here.
        /// </summary>
        public void RemoveDuplicatedSnapshotFailed(ZeroSessionSnapshotKey snapshotKey, Exception exception)
        {
            this.ExecuteActionForAllComponents(l => l.RemoveDuplicatedSnapshotFailed(snapshotKey, exception));
        }
    }
}
