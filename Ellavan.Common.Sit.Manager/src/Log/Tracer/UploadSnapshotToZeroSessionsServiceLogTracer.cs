/*
 * Logs a failed snapshot upload to the zero sessions as an Error entry stamped with the item's
 * status time. Shared operation-service logging comes from the base class.
 */
using System;
using Ellavan.Common.Sit.Manager.OperationService.Item;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
	internal class UploadSnapshotToZeroSessionsServiceLogTracer : OperationServiceCoreLogTracer, UploadSnapshotToZeroSessionsService.ILog, OperationServiceCore.ILog
	{
		public UploadSnapshotToZeroSessionsServiceLogTracer(Ellavan.Common.Sit.Tracer.ITracer tracer)
			: base(tracer)
		{
		}

		public void UploadSnapshotToZeroSessionFailed(DateTime itemStatusDateTime, Exception exception)
		{
			// itemStatusDateTime is formatted by string.Format with the current culture, not
			// through ToStringAttributeValue as in the UI facade tracers.
			tracer.Error(string.Format(File.Log.Tracer.Manager.UploadSnapshotToZeroSessionsServiceLogTracer.UploadSnapshotToZeroSessionFailed, itemStatusDateTime, Environment.NewLine, exception));
		}
	}
}
