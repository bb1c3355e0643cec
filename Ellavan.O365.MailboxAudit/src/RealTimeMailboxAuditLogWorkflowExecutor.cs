/*
 * Runs the real-time mailbox audit log workflow through SynchronizedWorkflowExecutor, keyed by the
 * scope id and the name "RealTimeMailboxAuditLog". Each workflow is built by a new
 * MailboxAuditLogWorkflowManager from the stored settings and logger. A timeout while entering is
 * traced and then rethrown as a new TimeoutException.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.MailboxAudit.ConfigurationServerHelpers;

namespace Ellavan.O365.MailboxAudit
{
	public class RealTimeMailboxAuditLogWorkflowExecutor : SynchronizedWorkflowExecutor
	{
        public RealTimeMailboxAuditLogWorkflowExecutor(NombaOnlineSettings configuration, ILogger logger)
            : base(configuration.ScopeSettings.Id, "RealTimeMailboxAuditLog")
        {
            this.configuration = configuration;
            this.logger = logger;
        }

        protected override IWorkflow CreateWorkflow()
        {
            var manager = new MailboxAuditLogWorkflowManager();
            return manager.CreateRealTimeWorkflow(configuration, logger);
        }

        protected override void EnterCore(TimeSpan timeout)
        {
            try
            {
                base.EnterCore(timeout);
            }
            catch (TimeoutException)
            {
                var errorMessage = "Real time work workflow was timeout";
                Trace.TraceError(errorMessage);
                // Callers receive only this fixed text; the caught exception is not attached as an
                // inner exception.
                throw new TimeoutException(errorMessage);
            }
        }

        private readonly NombaOnlineSettings configuration;
        private readonly ILogger logger;
	}
}
