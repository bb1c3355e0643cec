/*
 * Resolves a directory object id to a readable name by running Get-ExoRecipient through the
 * connection managed by the base class, then combining the returned DisplayName and SamAccountName
 * into one string.
 */
namespace Ellavan.O365.ExchangeOnline.ResolveGuid
{
    using System;
    using System.Management.Automation;
    using Ellavan.Common.Powershell;
    using Ellavan.Common.Powershell.Extensions;

    internal class PowerShellGetExoRecipientGuidMemberResolver : PowerShellGuidMemberResolver
    {
        internal PowerShellGetExoRecipientGuidMemberResolver(Lazy<IPowershellConnection> connection)
            : base(connection)
        {
        }

        protected override IPowershellCommand CreateCommand(string guid, IPowershellConnection connection)
        {
            var cmd = connection.CreateCommand();
            cmd.CommandText = "Get-ExoRecipient";
            // The GUID string comes from the base class in the default hyphenated Guid.ToString
            // form and is matched against ExternalDirectoryObjectId.
            cmd.Parameters.Add(new PowershellCommandParameter("ExternalDirectoryObjectId", guid));
            return cmd;
        }

        protected override string GetMemberName(PSObject psObject)
        {
            Boolean isNameOk = TryGetStringProperty(psObject?.GetAttribute("DisplayName"), out var name);
            Boolean isAccountOk = TryGetStringProperty(psObject?.GetAttribute("SamAccountName"), out var account);

            // The guard keeps the formatter from throwing when both are empty. DisplayName "Ann"
            // with SamAccountName "ann1" gives ann1\Ann, one value alone is returned as is, and
            // with neither set the method returns null.
            return isNameOk || isAccountOk
                ? ResolveGuidFormatter.FormatResolvedGuid(name, account)
                : null;
        }

        /// <summary>
        /// Null and empty count alike as missing, giving a null result and false.
        /// </summary>
        internal static Boolean TryGetStringProperty(String value, out String result)
        {
            result = null;
            if (!String.IsNullOrEmpty(value))
            {
                result = value;
                return true;
            }

            return false;
        }
    }
}
