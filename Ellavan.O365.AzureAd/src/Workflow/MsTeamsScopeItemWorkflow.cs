/*
 * Serves as the base for Teams scope-item workflows. It keeps the Office 365 configuration given
 * at construction and turns workflow errors into service records written through that
 * configuration's logger.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAdResources;
using System;

namespace Ellavan.O365.AzureAd.Workflow
{
	public abstract class MsTeamsScopeItemWorkflow : ScopeItemWorkflowExecutionManager
	{
		#region [ctor]

		protected MsTeamsScopeItemWorkflow(Office365WorkflowConfiguration configuration)
		{
			this.SetConfiguration(configuration);
		}

		#endregion

		#region Common settings

		private Office365WorkflowConfiguration _workflowConfiguration;

		protected Office365WorkflowConfiguration WorkflowConfiguration => this._workflowConfiguration;

		#endregion

		#region Methods

		private void SetConfiguration(Office365WorkflowConfiguration value)
		{
			this._workflowConfiguration = value;
		}

		protected override void LogError(Exception e)
		{
			// The record names the current scope as its source and uses the general event source
			// as its header.
			var record = new Ellavan.Auditing.Services.EllavanLogging.ServiceRecord(e.Message, this.WorkflowConfiguration.Configuration.ScopeSettings.Name, Ellavan.Auditing.Services.EllavanLogging.Status.Error, CollectorResources.EventSource);

			// For a duplicate item, the error code holds the id of the item already configured,
			// and a trace warning repeats that id. Other exceptions keep only their message.
			if (e is DuplicateItemException de)
			{
				record.ErrorCode = de.ExistingItemId.ToString();
				System.Diagnostics.Trace.TraceWarning(string.Format("Duplicated configuration item (item id: {0})", de.ExistingItemId));
			}

			this.WorkflowConfiguration.Logger.LogRecord(record);
		}
		#endregion
	}
}
