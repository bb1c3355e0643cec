/*
 * Base class for PowerShell lookups. A subclass supplies the command creator. The base runs the
 * first command over the stored connection and parses the first returned object into a principal.
 */
namespace Ellavan.O365.MailboxAudit.Sid
{
    using System.Linq;
    using Ellavan.ADA.ExchangeServer;
    using Ellavan.ADA.ExchangeServer.CommandExecution;
    using Ellavan.Common.Powershell;

    internal abstract class PowerShellSecurityPrincipalProvider : ISecurityPrincipalProvider
    {
        private readonly IPowershellConnection connection;

        protected PowerShellSecurityPrincipalProvider(IPowershellConnection connection)
        {
            this.connection = connection;
        }

        public bool TryGetPrincipal(string identity, out PSSecurityPrincipal principal)
        {
            // principal stays null whenever false is returned.
            principal = null;

            if (this.GetCommandCreator(identity).TryGetNextCommand(connection, out IPowershellCommand command))
            {
                // Only the first returned object is used, and any others are ignored.
                var psObject = command.Execute().FirstOrDefault();

                if (psObject != null)
                {
                    principal = PSSecurityPrincipalParser.Parse(psObject);

                    return true;
                }
            }

            return false;
        }

        protected abstract IRangeCommandCreator GetCommandCreator(string identity);
    }
}
