/*
 * Contract that turns a sequence of mailbox permissions into one generic security descriptor.
 */
namespace Ellavan.O365.MailboxAudit.SecurityDescriptor
{
    using System.Collections.Generic;
    using System.Security.AccessControl;

    using Ellavan.O365.MailboxPermissions.Models;

    public interface IMailboxPermissionSecurityDescriptorCreator
    {
        GenericSecurityDescriptor Create(IEnumerable<MailboxPermission> permissions);
    }
}
