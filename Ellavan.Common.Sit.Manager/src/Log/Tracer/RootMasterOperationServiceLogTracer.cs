/*
 * Adds one entry to the master operation-service tracer for the root master: an Error written when
 * updating its own configuration fails. All other master log calls are inherited from
 * MasterOperationServiceLogTracer.
 */
using System;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
	internal class RootMasterOperationServiceLogTracer : MasterOperationServiceLogTracer, MasterOperationService.ILog, OperationServiceCore.ILog
	{
		public RootMasterOperationServiceLogTracer(Ellavan.Common.Sit.Tracer.ITracer tracer)
			: base(tracer)
		{
		}

		public void UpdateOwnConfigurationFailed(Exception exception)
		{
			// No key is passed, so the line break is argument 0 and the exception argument 1.
			tracer.Error(string.Format(File.Log.Tracer.Manager.RootMasterOperationServiceLogTracer.UpdateOwnConfigurationFailed, Environment.NewLine, exception));
		}
	}
}
