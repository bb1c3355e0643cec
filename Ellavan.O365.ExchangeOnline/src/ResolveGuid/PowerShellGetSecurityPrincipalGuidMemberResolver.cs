/*
 * Looks up a security principal with Get-SecurityPrincipal, filtered by ExternalDirectoryObjectId,
 * and reports that object's ExternalDirectoryObjectId attribute as the resolved name.
 */
namespace Ellavan.O365.ExchangeOnline.ResolveGuid
{
    using System;
    using System.Management.Automation;
    using Ellavan.Common.Powershell;
    using Ellavan.Common.Powershell.Extensions;

    internal sealed class PowerShellGetSecurityPrincipalGuidMemberResolver : PowerShellGuidMemberResolver
    {
        internal PowerShellGetSecurityPrincipalGuidMemberResolver(Lazy<IPowershellConnection> connection)
            : base(connection)
        {
        }

        protected override IPowershellCommand CreateCommand(string guid, IPowershellConnection connection)
        {
            var cmd = connection.CreateCommand();
            cmd.CommandText = "Get-SecurityPrincipal";
            cmd.Parameters.Add(new PowershellCommandParameter("ExternalDirectoryObjectId", guid));
            return cmd;
        }

        protected override string GetMemberName(PSObject psObject)
        {
            // No null-conditional is needed because the base class returns early on a null result
            // before calling this. A null or empty attribute yields null, which the base treats as
            // unresolved.
            var name = psObject.GetAttribute("ExternalDirectoryObjectId");
            return string.IsNullOrEmpty(name) ? null : name;
        }

    }
}
