/*
 * Runs the mailbox audit tuner workflow through the synchronized base executor. It passes the
 * scope id and the fixed name "MailboxAuditTunerWorkflowExecutor.Sync" to the base. CreateWorkflow
 * builds the tuner workflow from the stored settings and logger. EnterCore turns a timeout from
 * the base into a TimeoutException saying another tuner instance is running.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;

namespace Ellavan.O365.MailboxAudit
{
    public class MailboxAuditTunerWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        private readonly NombaOnlineSettings _configuration;
        private readonly ILogger _logger;

        public MailboxAuditTunerWorkflowExecutor(NombaOnlineSettings configuration, ILogger logger) : base(configuration.ScopeSettings.Id, $"{nameof(MailboxAuditTunerWorkflowExecutor)}.Sync")
        {
            _configuration = configuration;
            _logger = logger;
        }

        protected override IWorkflow CreateWorkflow()
        {
            var workflowManager = new MailboxAuditLogWorkflowManager();
            return workflowManager.CreateMailboxAuditWorklow(this._configuration, this._logger);
        }

        protected override void EnterCore(TimeSpan timeout)
        {
            try
            {
                base.EnterCore(timeout);
            }
            catch (TimeoutException)
            {
                string errorMessage = "The other instance of Mailbox Audit Tuner Task is running. " +
                                      "Please wait while the collector will be available.";
                Trace.TraceError(errorMessage);
                // The message is traced before the rethrow, and the original timeout is not kept
                // as the inner exception.
                throw new TimeoutException("The other instance of Mailbox Audit Tuner Task is running. " +
                                           "Please wait while the collector will be available.");
            }
        }
    }
}
