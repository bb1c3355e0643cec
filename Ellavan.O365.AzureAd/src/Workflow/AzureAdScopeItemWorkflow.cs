/*
 * Base class for Azure AD scope-item workflows. It keeps the configuration passed to its
 * constructor and reports errors through that configuration's logger. LogError turns an exception
 * into a service record with Error status, tagged with the scope name and the collector event
 * source.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAdResources;
using System;

namespace Ellavan.O365.AzureAd.Workflow
{
    public abstract class AzureAdScopeItemWorkflow : ScopeItemWorkflowExecutionManager
    {
        private AzureAdWorkflowConfiguration _workflowConfiguration;

        protected AzureAdScopeItemWorkflow(AzureAdWorkflowConfiguration configuration)
        {
            SetWorkflowConfiguration(configuration);
        }

        protected AzureAdWorkflowConfiguration WorkflowConfiguration
        {
            get { return _workflowConfiguration; }
        }

        private void SetWorkflowConfiguration(AzureAdWorkflowConfiguration value)
        {
            _workflowConfiguration = value;
        }

        protected override void LogError(Exception ex)
        {
            // Only the exception message is recorded, not its type or stack trace. Reading Logger
            // and Configuration here can load settings and build the loggers if that has not
            // happened yet.
            WorkflowConfiguration.Logger.LogRecord(new ServiceRecord(ex.Message, WorkflowConfiguration.Configuration.ScopeSettings.Name, Status.Error, CollectorResources.EventSource));
        }
    }
}
