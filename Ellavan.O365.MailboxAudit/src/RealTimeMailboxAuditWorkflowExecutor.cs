/*
 * Runs the real-time mailbox audit workflow through SynchronizedWorkflowExecutor, keyed by the
 * scope id and the name "RealTimeMailboxAudit". Each workflow comes from a new
 * MailboxAuditRealtimeWorkflowManager built from the stored settings and logger. A timeout while
 * entering is traced and then rethrown as a new TimeoutException.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.MailboxAudit.ConfigurationServerHelpers;

namespace Ellavan.O365.MailboxAudit
{
	public class RealTimeMailboxAuditWorkflowExecutor : SynchronizedWorkflowExecutor
	{
        public RealTimeMailboxAuditWorkflowExecutor(NombaOnlineSettings settings, ILogger logger)
            : base(settings.ScopeSettings.Id, "RealTimeMailboxAudit")
        {
            this.settings = settings;
            this.logger = logger;
        }

        protected override IWorkflow CreateWorkflow()
        {
            return new MailboxAuditRealtimeWorkflowManager(settings, logger).CreateWorkflow();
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
                // The caught exception is discarded, so callers see only this message.
                throw new TimeoutException(errorMessage);
            }
        }

        private readonly NombaOnlineSettings settings;
        private readonly ILogger logger;
	}
}
