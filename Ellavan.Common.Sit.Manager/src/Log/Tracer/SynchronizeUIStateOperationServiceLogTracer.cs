/*
 * Reports a failed remote-storage session check from the UI state synchronization service as an
 * Error entry. The entry carries the status time being checked. Shared operation-service logging
 * is inherited.
 */
using System;
using Ellavan.Common.Sit.Manager.OperationService.Container;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
	internal class SynchronizeUIStateOperationServiceLogTracer : OperationServiceCoreLogTracer, SynchronizeUIStateOperationService.ILog, OperationServiceCore.ILog
	{
		public SynchronizeUIStateOperationServiceLogTracer(Ellavan.Common.Sit.Tracer.ITracer tracer)
			: base(tracer)
		{
		}

		public void CheckRemoteStorageSessionFailed(DateTime statusDateTime, Exception exception)
		{
			// statusDateTime goes in as a DateTime, so string.Format renders it with the current
			// culture unless the resource format item gives its own format.
			tracer.Error(string.Format(File.Log.Tracer.Manager.SynchronizeUIStateOperationServiceLogTracer.CheckRemoteStorageSessionFailed, statusDateTime, Environment.NewLine, exception));
		}
	}
}
