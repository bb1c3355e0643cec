/*
 * Runs the Teams diff-query workflow through the synchronized executor base, identified by the
 * scope id and a resource display name. Each CreateWorkflow call builds a new workflow from
 * TeamsDiffWorkflowFactory with the stored settings and logger. If entering times out, the error
 * is traced and a new TimeoutException carrying the resource message replaces the original.
 */
using System;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.Resources;

namespace Ellavan.O365.AzureActivityDataProvider.Teams.Workflow.Executors
{
	public class MsTeamsDiffQueryWorkflowExecutor : SynchronizedWorkflowExecutor
	{
		private readonly AzureAdSettings settings;
		private readonly ILogger logger;

		public MsTeamsDiffQueryWorkflowExecutor(AzureAdSettings settings, ILogger logger) : base(settings.ScopeSettings.Id, Ellavan.O365.AzureAd.Resources.Resources.MsTeamsDiffQueryWorkflowExecutorDisplayName)
		{
			this.settings = settings;
			this.logger = logger;
		}

		protected override IWorkflow CreateWorkflow()
		{
			return new TeamsDiffWorkflowFactory(settings, logger).CreateWorkflow();
		}

		protected override void EnterCore(TimeSpan timeout)
		{
			try
			{
				base.EnterCore(timeout);
			}
			catch(TimeoutException)
			{
				string message = Ellavan.O365.AzureAd.Resources.Resources.AzureAuditDataProcessingError;
				System.Diagnostics.Trace.TraceError(message);
				throw new TimeoutException(message);
			}
		}
	}
}
