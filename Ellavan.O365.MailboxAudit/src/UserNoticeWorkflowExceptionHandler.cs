/*
 * Workflow exception handler that supplies the user notice delivery failure text from resources as
 * its email failure message.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.O365.MailboxAudit.Resources;

namespace Ellavan.O365.MailboxAudit
{
    public class UserNoticeWorkflowExceptionHandler : WorkflowExceptionHandler
    {
        public UserNoticeWorkflowExceptionHandler(Ellavan.Auditing.Services.EllavanLogging.ILogger logger, string managedObjectName, string source)
            : base(logger, managedObjectName, source)
        {
        }

        protected override string EmailDeliveryFailedMessage => Resources.Resources.UserNoticeDeliveryFailed;
    }
}
