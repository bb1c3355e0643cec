/*
 * Builds the executor for an incremental state-in-time scope item. It pairs the container and
 * scope configuration with a cancellation token that works across processes and is named after the
 * scope id.
 */
using System;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
	public class StateInTimeIncScopeItemWorkflow : AdCommonScopeItemExecutionManager
	{
		/// <summary>
		/// These are kept here because CreateExecutor needs the scope id and the error file name.
		/// </summary>
		private Guid scopeId;
		private string errorFileName;

		public StateInTimeIncScopeItemWorkflow(Guid containerId, Guid scopeId, string errorFileName)
			: base(containerId, scopeId, errorFileName, null)
		{
			this.scopeId = scopeId;
			this.errorFileName = errorFileName;
		}

		protected override SynchronizedExecutor CreateExecutor()
		{
			// The snapshot upload helper builds a token source from the same template and scope
			// id, and cancels it when it needs this scope's incremental run to stop.
			ICancellationToken cancellationToken =
				new InterProcessCancellationTokenSource(
					string.Format(
						Ellavan.Auditing.Constants.GlobalWaitHandleNames.StateInTimeCancellationTemplate,
						scopeId)).Token;

			return new StateInTimeIncWorkflowExecutor(
				this.CommonContainerConfiguration,
				this.Configuration,
				this.EventLogger,
				cancellationToken,
				errorFileName);
		}
	}
}
