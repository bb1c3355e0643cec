/*
 * Resolves principals through the security principal lookup command built for the single given
 * identity.
 */
namespace Ellavan.O365.MailboxAudit.Sid
{
    using Ellavan.ADA.ExchangeServer.CommandExecution;
    using Ellavan.Common.Powershell;

    internal class PowerShellNativeSecurityPrincipalProvider : PowerShellSecurityPrincipalProvider
    {
        public PowerShellNativeSecurityPrincipalProvider(IPowershellConnection connection) : base(connection)
        {
        }

        protected override IRangeCommandCreator GetCommandCreator(string identity)
        {
            // The first argument 1 is paired with a one-element identity array.
            return GetSecurityPrincipalCreatorFactory.GetCreatorByName(
                1,
                new[] { identity });
        }
    }
}
