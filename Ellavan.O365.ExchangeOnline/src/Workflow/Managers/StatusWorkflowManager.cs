/*
 * Builds a one-item workflow that reads the admin audit log status for a scope over an IPC
 * channel. The work item fails by throwing when any received result has Warning status.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.O365.ExchangeAuditServices.AdminAuditLog;
using Ellavan.O365.ExchangeOnlineResources;

namespace Ellavan.O365.ExchangeOnline.Workflow.Managers
{
    public class StatusWorkflowManager
    {
        private ScopeCommonSettings scopeConfiguration;
        private string shortTermArchivePath;

        public StatusWorkflowManager(ScopeCommonSettings scopeConfiguration, string shortTermArchivePath)
        {
            this.scopeConfiguration = scopeConfiguration;
            this.shortTermArchivePath = shortTermArchivePath;
        }
        public IWorkflow CreateWorkflow()
        {
            Trace.TraceInformation(Resources.Resources.ScopeStatusCollectionStarted, this.scopeConfiguration.Id);

            var workflow = new Ellavan.Auditing.Workflow.Workflow(true);
            Action action = () =>
            {

                List<WorkflowComponentExecutionResult> results = new List<WorkflowComponentExecutionResult>();

                var repositoryPathManager = 
                    new AdminAuditLogRepositoryPathManager(scopeConfiguration.Id, shortTermArchivePath);
                // The channel name is the admin audit log status file name derived from this
                // scope's id and the short-term archive path.
                results.Add(ReceiveStatusInformation(repositoryPathManager.GetAALStatusFileName()));

                var notSuccesssfulResult = results.Where(e => e.Status == WorkflowComponentStatus.Warning).ToList();
                // Any Warning result throws. The message is the scope name followed by each
                // description on its own line, so scope S with descriptions A and B gives S,
                // newline, A, newline, B.
                if (notSuccesssfulResult.Count() > 0)
                {
                    throw new Exception(this.scopeConfiguration.Name + notSuccesssfulResult.Aggregate(string.Empty, (e, item) => e + Environment.NewLine + item.Description));
                }
            };

            workflow.AddWorkItem(new ActionWorkItem(action));
            return workflow;
        }

        /// <summary>
        /// Opens the named channel, reads one status and disposes the server through the using
        /// block. Returns null when GetStatus yields nothing.
        /// </summary>
        private WorkflowComponentExecutionResult ReceiveStatusInformation (string statusSharedMemoryName)
        {
            WorkflowComponentExecutionResult result = null;
            using (IpcWorkflowResultStatusManagerServer statusReceiver = new IpcWorkflowResultStatusManagerServer(statusSharedMemoryName))
            {
                statusReceiver.OpenConnection();
                var status = statusReceiver.GetStatus();
                if (status != null)
                {
                    result = status;
                }
            }
            return result;
        }
    }
}
