/*
 * Extends the shared operation-service status logging with a handler for failed historical-session
 * uploads to remote storage, which records the exception as an error on the base-class
 * registrator.
 */
using System;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Manager.OperationService.Container;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Status;

namespace Ellavan.Common.Sit.Manager.Log.Status;

internal class UploadHistoricalSessionOnRemoteStorageServiceLogStatus : OperationServiceCoreLogStatus, UploadHistoricalSessionOnRemoteStorageService.ILog, global::Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog
{
	public UploadHistoricalSessionOnRemoteStorageServiceLogStatus(IStatusRegistrator statusRegistrator)
		: base(statusRegistrator)
	{
	}

	public void UploadHistoricalSessionOnRemoteStorageFailed(SessionKey sessionKey, Exception exception)
	{
		// Only the error is added; no finish notification is sent here.
		base.statusRegistrator.AddError(exception);
	}
}
