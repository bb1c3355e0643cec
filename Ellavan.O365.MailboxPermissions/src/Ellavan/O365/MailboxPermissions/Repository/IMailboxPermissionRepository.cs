/*
 * Contract that returns the mailbox permissions found for one identity string.
 */
using System.Collections.Generic;
using Ellavan.O365.MailboxPermissions.Models;

namespace Ellavan.O365.MailboxPermissions.Repository
{
    public interface IMailboxPermissionRepository
    {
        IEnumerable<MailboxPermission> GetPermissions(string identity);
    }
}
