/*
 * Runs the initial scope workflow for one scope item, building an InitialWorkflowExecutor from the
 * summary configuration. It reports status back through an IPC client bound to the given error
 * file name.
 */
using System;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.Resources;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class InitialScopeItemWorkflow : AzureAdScopeItemWorkflow, IDisposable
    {
        private readonly IpcWorkflowResultStatusClient _workflowStatusManager;

        public InitialScopeItemWorkflow(Guid containerId, Guid scopeItemId, string errorFileName)
            : base(new SummaryAzureAdWorkflowConfiguration(containerId, scopeItemId))
        {
            _workflowStatusManager = new IpcWorkflowResultStatusClient(errorFileName);
        }

        /// <summary>
        /// If building the executor throws, the error is logged, Failed with the exception message
        /// is sent through the IPC client, and null is returned instead of an executor.
        /// </summary>
        protected override SynchronizedExecutor CreateExecutor()
        {
            try
            {
                var executor = new InitialWorkflowExecutor(WorkflowConfiguration.Configuration, WorkflowConfiguration.Logger, _workflowStatusManager);
                return executor;
            }
            catch (Exception exception)
            {
                LogError(exception);
                _workflowStatusManager.SetStatus(WorkflowComponentStatus.Failed, exception.Message);
            }
            return null;
        }



        /// <summary>
        /// Disposes the configuration only when it is a SummaryAzureAdWorkflowConfiguration;
        /// otherwise it does nothing.
        /// </summary>
        public void Dispose()
        {
            var configuration = WorkflowConfiguration as SummaryAzureAdWorkflowConfiguration;
            if (configuration == null)
            {
                return;
            }
            
            configuration.Dispose();
        }
    }
}
