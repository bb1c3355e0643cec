/*
 * Writes an Error entry when uploading a historical session to remote storage fails. The entry is
 * keyed by the session. Other operation-service log calls are inherited from
 * OperationServiceCoreLogTracer.
 */
using System;
using Ellavan.Common.Sit.Manager.OperationService.Container;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
	internal class UploadHistoricalSessionOnRemoteStorageServiceLogTracer : OperationServiceCoreLogTracer, UploadHistoricalSessionOnRemoteStorageService.ILog, OperationServiceCore.ILog
	{
		public UploadHistoricalSessionOnRemoteStorageServiceLogTracer(Ellavan.Common.Sit.Tracer.ITracer tracer)
			: base(tracer)
		{
		}

		public void UploadHistoricalSessionOnRemoteStorageFailed(SessionKey sessionKey, Exception exception)
		{
			// The session key, line break and exception fill format arguments 0, 1 and 2 in that
			// order.
			tracer.Error(string.Format(File.Log.Tracer.Manager.UploadHistoricalSessionOnRemoteStorageServiceLogTracer.UploadHistoricalSessionOnRemoteStorageFailed, sessionKey, Environment.NewLine, exception));
		}
	}
}
