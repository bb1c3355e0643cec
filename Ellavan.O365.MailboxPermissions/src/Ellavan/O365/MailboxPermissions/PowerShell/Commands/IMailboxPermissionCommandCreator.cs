/*
 * Contract that builds a PowerShell command for one identity string.
 */
using Ellavan.Common.Powershell;

namespace Ellavan.O365.MailboxPermissions.PowerShell.Commands
{
    public interface IMailboxPermissionCommandCreator
    {
        IPowershellCommand CreateCommand(string identity);
    }
}
