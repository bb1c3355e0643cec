/*
 * Sends one failure from the zero-session cleanup service for deleted-item snapshots to the shared
 * tracer: a failed snapshot removal is written as an Error entry. The tracer field and the common
 * operation-service log calls come from the inherited OperationServiceCoreLogTracer.
 */
using System;
using Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
	internal class RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogTracer : OperationServiceCoreLogTracer, RemoveDeletedItemsSnapshotsFromZeroSessionService.ILog, OperationServiceCore.ILog
	{
		public RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogTracer(Ellavan.Common.Sit.Tracer.ITracer tracer)
			: base(tracer)
		{
		}

		public void RemoveDeletedItemSnapshotFailed(ZeroSessionSnapshotKey zeroSessionSnapshotKey, Exception exception)
		{
			// The snapshot key is format argument 0, Environment.NewLine argument 1 and the
			// exception argument 2, so the resource text decides where the line break falls.
			tracer.Error(string.Format(File.Log.Tracer.Manager.RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogTracer.RemoveDeletedItemSnapshotFailed, zeroSessionSnapshotKey, Environment.NewLine, exception));
		}
	}
}
