/*
 * Workflow exception handler for mailbox audit that keeps the base behavior but takes its
 * email-delivery-failure message from this assembly's resources.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.MailboxAudit.Resources;

namespace Ellavan.O365.MailboxAudit
{
    public class MailboxAuditWorkflowExceptionHandler : WorkflowExceptionHandler
    {
        public MailboxAuditWorkflowExceptionHandler(ILogger logger, string managedObjectName, string source)
            : base(logger, managedObjectName, source)
        {
        }

        protected override string EmailDeliveryFailedMessage
        {
            get { return Resources.Resources.ActivitySummaryDeliveryFailed;}
        }
    }
}
