/*
 * Handles the log for uploading the zero session to the database. Per-item upload failures are
 * written as Error and per-item warnings as Warning, and both return false. A failed snapshot
 * check is written as Error with the zero-session snapshot key. Shared operation-service logging
 * is inherited.
 */
using System;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Manager.OperationService.Container;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
	internal class UploadZeroSessionToDatabaseServiceLogTracer : OperationServiceCoreLogTracer, UploadZeroSessionToDatabaseService.ILog, OperationServiceCore.ILog
	{
		public UploadZeroSessionToDatabaseServiceLogTracer(Ellavan.Common.Sit.Tracer.ITracer tracer)
			: base(tracer)
		{
		}

		public bool ItemUploadFailed(ItemKey itemKey, Exception exception)
		{
			tracer.Error(string.Format(File.Log.Tracer.Manager.UploadZeroSessionToDatabaseServiceLogTracer.ItemUploadFailed, itemKey, Environment.NewLine, exception));
			// Returns false on every call. It differs from ItemUploadWarning only in the resource
			// text and the trace level.
			return false;
		}


		public bool ItemUploadWarning(ItemKey itemKey, Exception exception)
		{
			tracer.Warning(string.Format(File.Log.Tracer.Manager.UploadZeroSessionToDatabaseServiceLogTracer.ItemUploadWarning, itemKey, Environment.NewLine, exception));
			// Also always false, so the caller cannot tell a warning from a failure by the return
			// value.
			return false;
		}


		public void CheckSnapshotFailed(ZeroSessionSnapshotKey zeroSessionSnapshotKey, Exception exception)
		{
			// The snapshot key, line break and exception are format arguments 0, 1 and 2.
			tracer.Error(string.Format(File.Log.Tracer.Manager.UploadZeroSessionToDatabaseServiceLogTracer.CheckSnapshotFailed, zeroSessionSnapshotKey, Environment.NewLine, exception));
		}
	}
}
