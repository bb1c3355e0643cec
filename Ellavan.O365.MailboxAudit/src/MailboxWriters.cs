// The other halves of the partial workflow managers, lost from the tree; written from their
// callers: the mailbox dump writers (115's MailboxStorageFactory, whose maps the snapshots read).
using Ellavan.ADA.ExchangeServer;
using Ellavan.Common.Services.IO;
using Ellavan.O365.MailboxPermissions;

namespace Ellavan.O365.MailboxAudit
{
    internal partial class MailboxEnumerationWorkflowManager
    {
        private static ITransactionalWriter<PSMailbox> CreateMailboxStorageWriter(string path)
        {
            return new MailboxStorageFactory().CreateWriter(path);
        }
    }

    public partial class MailboxPermissionsWorkflowManager
    {
        private static ITransactionalWriter<PSMailbox> CreateMailboxWriter(string path)
        {
            return new MailboxStorageFactory().CreateWriter(path);
        }
    }
}
