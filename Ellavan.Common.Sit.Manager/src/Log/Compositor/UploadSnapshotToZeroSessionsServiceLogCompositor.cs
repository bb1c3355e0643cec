/*
 * Merges UploadSnapshotToZeroSessionsService ILog components into one ILog. Any members beyond the
 * snapshot upload failure come from OperationServiceCoreLogCompositorBase. That failure is relayed
 * with its period start and exception through ExecuteActionForAllComponents.
 */
using System;

namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    using static Ellavan.Common.Sit.Manager.OperationService.Item.UploadSnapshotToZeroSessionsService;
    internal class UploadSnapshotToZeroSessionsServiceLogCompositor :
        OperationServiceCoreLogCompositorBase<ILog>, ILog
    {
        public UploadSnapshotToZeroSessionsServiceLogCompositor(params ILog[] components)
            : base(components)
        {
        }

        public void UploadSnapshotToZeroSessionFailed( DateTime startPeriod, Exception exception )
        {
            ExecuteActionForAllComponents( c => c.UploadSnapshotToZeroSessionFailed( startPeriod, exception ) );
        }
    }
}
