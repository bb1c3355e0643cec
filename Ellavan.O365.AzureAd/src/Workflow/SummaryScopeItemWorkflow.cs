/*
 * Runs the summary workflow for one scope. Executor creation failures are reported as Failed
 * through an IPC status client bound to errorFileName.
 */
using System;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAdResources;

namespace Ellavan.O365.AzureAd.Workflow
{
	public class SummaryScopeItemWorkflow : AzureAdScopeItemWorkflow, IDisposable
	{
		private readonly IpcWorkflowResultStatusClient _resultStatusClient;

		public SummaryScopeItemWorkflow(Guid containerId, Guid scopeItemId, string errorFileName) :
			base(new SummaryAzureAdWorkflowConfiguration(containerId, scopeItemId))
		{
			_resultStatusClient = new IpcWorkflowResultStatusClient(errorFileName);
		}

		/// <summary>
		/// If creating the executor throws, the error is logged, Failed and the message are sent
		/// through the status client, and null is returned.
		/// </summary>
		protected override SynchronizedExecutor CreateExecutor()
		{
			try
			{
				return new ReportingWorkflowExecutor(WorkflowConfiguration.Configuration, WorkflowConfiguration.Logger, _resultStatusClient);
			}
			catch (Exception ex)
			{
				LogError(ex);

				_resultStatusClient.SetStatus(WorkflowComponentStatus.Failed, ex.Message);
			}

			return null;
		}

		/// <summary>
		/// Disposes the configuration, cast to SummaryAzureAdWorkflowConfiguration.
		/// </summary>
		public void Dispose()
		{
			((SummaryAzureAdWorkflowConfiguration) WorkflowConfiguration).Dispose();
		}
	}
}
