/*
 * Contract for turning a sequence of PowerShell output objects into a sequence of
 * MailboxPermission models.
 */
using System.Collections.Generic;
using System.Management.Automation;
using Ellavan.O365.MailboxPermissions.Models;

namespace Ellavan.O365.MailboxPermissions.Parsers
{
    public interface IMailboxPermissionParser
    {
        IEnumerable<MailboxPermission> Parse(IEnumerable<PSObject> psObjects);
    }
}
