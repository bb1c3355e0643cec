/*
 * Runs the mailbox permissions workflow through a synchronized executor keyed by the scope id and
 * a fixed instance id. It turns entry timeouts into a localized message and builds a fresh
 * workflow from the stored settings each time one is needed.
 */
using System;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.MailboxAudit.Resources;

namespace Ellavan.O365.MailboxAudit
{
    public class MailboxPermissionsWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        /// <summary>
        /// Passed to the base constructor together with the scope id.
        /// </summary>
        public const string InstanceId = "FB1824D7-D78B-45D7-BC88-D610ACC4F38F";

        private readonly NombaOnlineSettings mNombaSettings;
        private readonly ILogger mLogger;
        private readonly DateTime mStartTime;
        private readonly int mConnectionsCount;

        public MailboxPermissionsWorkflowExecutor(NombaOnlineSettings nombaSettings, ILogger logger,
            DateTime startTime, int connectionsCount) : base(nombaSettings.ScopeSettings.Id, InstanceId)
        {
            mNombaSettings = nombaSettings;
            mLogger = logger;
            mStartTime = startTime;
            mConnectionsCount = connectionsCount;
        }

        protected override void EnterCore(TimeSpan timeout)
        {
            try
            {
                // Other exceptions from entering propagate unchanged; only TimeoutException is
                // rewritten.
                base.EnterCore(timeout);
            }
            catch (TimeoutException e)
            {
                // The full exception text goes to the trace, while the rethrown TimeoutException
                // carries only the resource message.
                var errMsg = Resources.Resources.PermissionsTimeoutError + Environment.NewLine + e.ToString();
                System.Diagnostics.Trace.TraceError(errMsg);
                throw new TimeoutException(Resources.Resources.PermissionsTimeoutError);
            }
        }

        protected override IWorkflow CreateWorkflow()
        {
            // A new manager is created per call from the values captured in the constructor.
            var workflowManager = new MailboxPermissionsWorkflowManager(
                mNombaSettings, mLogger, mStartTime, mConnectionsCount);
            var workflow = workflowManager.CreateWorkflow();
            return workflow;
        }
    }
}
