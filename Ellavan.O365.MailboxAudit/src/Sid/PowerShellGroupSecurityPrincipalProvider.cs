/*
 * Resolves principals through a group lookup command built for the single given identity.
 */
namespace Ellavan.O365.MailboxAudit.Sid
{
    using Ellavan.ADA.ExchangeServer.CommandExecution;
    using Ellavan.Common.Powershell;

    internal class PowerShellGroupSecurityPrincipalProvider : PowerShellSecurityPrincipalProvider
    {
        public PowerShellGroupSecurityPrincipalProvider(IPowershellConnection connection) : base(connection)
        {
        }

        protected override IRangeCommandCreator GetCommandCreator(string identity)
        {
            // Builds a command creator for exactly one identity.
            return GetGroupCreatorFactory.GetCreatorByName(1, new[] { identity });
        }
    }
}
