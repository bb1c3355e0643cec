/*
 * Extends the shared operation-service status logging with a handler for failed snapshot uploads
 * into zero sessions, which records the exception as an error on the base-class registrator.
 */
using System;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Manager.OperationService.Item;
using Ellavan.Common.Sit.Sessions.Session;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Status;

namespace Ellavan.Common.Sit.Manager.Log.Status;

internal class UploadSnapshotToZeroSessionsServiceLogStatus : OperationServiceCoreLogStatus, UploadSnapshotToZeroSessionsService.ILog, global::Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog
{
	public UploadSnapshotToZeroSessionsServiceLogStatus(IStatusRegistrator statusRegistrator)
		: base(statusRegistrator)
	{
	}

	public void UploadSnapshotToZeroSessionFailed(DateTime beginScanDateTime, Exception exception)
	{
		// Only the error is added; no finish notification is sent here.
		base.statusRegistrator.AddError(exception);
	}
}
