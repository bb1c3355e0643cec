/*
 * Runs the mailbox audit log workflow under a lock keyed by the scope id and the workflow name, so
 * only one run per scope proceeds at a time. Each execution builds a new workflow from the stored
 * settings, logger and start time, and runs it to completion.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;

namespace Ellavan.O365.MailboxAudit
{
    /// <summary>
    /// Implements <see cref="SynchronizedExecutor"/> to synchronize mailbox audit workflow execution.
    /// </summary>
    public class MailboxAuditLogWorkflowExecutor : SynchronizedExecutor
    {
        private readonly NombaOnlineSettings _configuration;
        private readonly ILogger _logger;
        private DateTime _processStartTime;
        private readonly MailboxAuditLogWorkflowSettings _mboxWorkflowSettings;

        public MailboxAuditLogWorkflowExecutor(NombaOnlineSettings configuration, ILogger logger, DateTime startTime)
            : base(SynchronizedWorkflowExecutor.CreateInstanceId(configuration.ScopeSettings.Id, "MailboxAuditLogWorkflow"))
        {
            _configuration = configuration;
            _logger = logger;
            _processStartTime = startTime;
        }

        protected override void ExecuteCore()
        {
            // Every run made by this instance gets the same start time that was passed to the
            // constructor.
            MailboxAuditLogWorkflowManager manager = new MailboxAuditLogWorkflowManager();
            manager.CreateWorkflow(_configuration, _logger, _processStartTime).Run();
        }


        /// <summary>
        /// A lock timeout is traced and rethrown as a new TimeoutException with a fixed message,
        /// and the original exception is dropped.
        /// </summary>
        protected override void EnterCore(TimeSpan timeout)
        {
            try
            {
                base.EnterCore(timeout);
            }
            catch (TimeoutException)
            {
                var errorMessage = "Another instance of exchange managed object audit log already acquired the lock.";
                Trace.TraceError(errorMessage);
                throw new TimeoutException(errorMessage);
            }
        }
    }
}
