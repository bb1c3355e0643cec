/*
 * Writes an Error entry when the service that clears expired snapshots from the zero session fails
 * to remove one. The entry is keyed by that snapshot. Common operation-service logging is
 * inherited from OperationServiceCoreLogTracer.
 */
using System;
using Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
	internal class RemoveExpiredSnapshotsFromZeroSessionServiceLogTracer : OperationServiceCoreLogTracer, RemoveExpiredSnapshotsFromZeroSessionService.ILog, OperationServiceCore.ILog
	{
		public RemoveExpiredSnapshotsFromZeroSessionServiceLogTracer(Ellavan.Common.Sit.Tracer.ITracer tracer)
			: base(tracer)
		{
		}

		public void RemoveExpiredZeroSessionSnapshotFailed(ZeroSessionSnapshotKey zeroSessionSnapshotKey, Exception exception)
		{
			// Arguments are passed in the order snapshot key, line break, exception, the same
			// layout the other snapshot-removal tracers use.
			tracer.Error(string.Format(File.Log.Tracer.Manager.RemoveExpiredSnapshotsFromZeroSessionServiceLogTracer.RemoveExpiredZeroSessionSnapshotFailed, zeroSessionSnapshotKey, Environment.NewLine, exception));
		}
	}
}
