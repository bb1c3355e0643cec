/*
 * Abstract base for scope-item workflows that keeps the mailbox-audit configuration passed in at
 * construction. LogError is sealed, so every subclass reports errors the same way: the exception
 * message goes out as an Error record tagged with the scope name and the collector event source.
 */
using System;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnlineResources;

namespace Ellavan.O365.MailboxAudit
{
    public abstract class MailboxAuditScopeItemWorkflow : ScopeItemWorkflowExecutionManager
    {
        private MailboxAuditWorkflowConfiguration _workflowConfiguration;

        protected MailboxAuditScopeItemWorkflow(MailboxAuditWorkflowConfiguration configuration)
        {
            Initialize(configuration);
        }

        protected MailboxAuditWorkflowConfiguration WorkflowConfiguration => _workflowConfiguration;

        private void Initialize(MailboxAuditWorkflowConfiguration configuration)
        {
            _workflowConfiguration = configuration;
        }

        protected sealed override void LogError(Exception e)
        {
            // Reading Logger and Configuration here can trigger their lazy creation, including a
            // configuration load on first use.
            WorkflowConfiguration.Logger.LogRecord(
                new ServiceRecord(
                    e.Message,
                    WorkflowConfiguration.Configuration.ScopeSettings.Name,
                    Status.Error,
                    CollectorResources.EventSource));
        }
    }
}
