/*
 * Base for Exchange Online scope item workflows. It keeps the configuration passed at construction
 * and overrides LogError so that errors go to that configuration's logger as error service
 * records, tagged with the scope name and the collector event source.
 */
namespace Ellavan.O365.ExchangeOnline
{
    using System;
    using Ellavan.Auditing.Services.EllavanLogging;
    using Ellavan.Auditing.Workflow;
    using Ellavan.O365.ExchangeOnlineResources;

    public abstract class ExchangeOnlineScopeItemWorkflow : ScopeItemWorkflowExecutionManager
    {
        private ExchangeOnlineWorkflowConfiguration workflowConfiguration;

        protected ExchangeOnlineScopeItemWorkflow(ExchangeOnlineWorkflowConfiguration configuration)
        {
            SetWorkflowConfiguration(configuration);
        }

        protected ExchangeOnlineWorkflowConfiguration WorkflowConfiguration
        {
            get { return workflowConfiguration; }
        }

        private void SetWorkflowConfiguration(ExchangeOnlineWorkflowConfiguration value)
        {
            workflowConfiguration = value;
        }        

        protected override void LogError(Exception exception)
        {
            // Only the exception message is recorded, not the stack trace. Reading Logger and
            // Configuration here can trigger their lazy loading on first use.
            WorkflowConfiguration.Logger.LogRecord(
                new ServiceRecord(
                    exception.Message, 
                    WorkflowConfiguration.Configuration.ScopeSettings.Name, 
                    Status.Error, 
                    CollectorResources.EventSource));
        }  
    }
}
