/*
 * Routes the duplicate-snapshot cleanup service's single failure message to the tracer at Error
 * level, keyed by the zero-session snapshot whose removal failed. Everything else in the
 * operation-service log contract is served by the inherited OperationServiceCoreLogTracer, which
 * also holds the tracer passed to the constructor.
 */
using System;
using Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
	internal class RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogTracer : OperationServiceCoreLogTracer, RemoveDublicatedSnapshotsFromZeroSessionOperationService.ILog, OperationServiceCore.ILog
	{
		public RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogTracer(Ellavan.Common.Sit.Tracer.ITracer tracer)
			: base(tracer)
		{
		}

		public void RemoveDuplicatedSnapshotFailed(ZeroSessionSnapshotKey zeroSessionSnapshotKey, Exception exception)
		{
			// The format arguments follow the same order as in the other zero-session tracers:
			// snapshot key, line break, then exception.
			tracer.Error(string.Format(File.Log.Tracer.Manager.RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogTracer.RemoveDuplicatedSnapshotFailed, zeroSessionSnapshotKey, Environment.NewLine, exception));
		}
	}
}
