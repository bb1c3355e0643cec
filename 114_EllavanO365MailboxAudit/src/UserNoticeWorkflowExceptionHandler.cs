using Ellavan.Auditing.Workflow;
using Ellavan.O365.MailboxAudit.Resources;

namespace Ellavan.O365.MailboxAudit
{
    /// <summary>
    /// Supplies the user notice text for email delivery failures.
    /// </summary>
    public class UserNoticeWorkflowExceptionHandler : WorkflowExceptionHandler
    {
        protected override string EmailDeliveryFailedMessage => Resources.Resources.UserNoticeDeliveryFailed;
    }
}
