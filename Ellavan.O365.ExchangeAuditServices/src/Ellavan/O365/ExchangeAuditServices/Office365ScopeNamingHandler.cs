/*
 * Chooses the scope name and falls back to the configured scope Name whenever the credentials or
 * the user name cannot supply a domain.
 */
using System.Diagnostics;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using System.Linq;

namespace Ellavan.O365.ExchangeAuditServices
{
    /// <summary>
    /// For PowerShell (account) credentials the scope is named after the domain part of the user name.
    /// </summary>
    public class Office365ScopeNamingHandler : ScopeNamingHandler
    {
        public override string GetValidScopeName(ScopeCommonSettings scopeSettings)
        {
            if (scopeSettings.CredentialsType == CredentialsType.Account)
            {
                Trace.TraceInformation("Getting tenant name for locale");

                if (scopeSettings.AccountInfo.UserName.Contains('@'))
                {
                    var atCharIndex = scopeSettings.AccountInfo.UserName.LastIndexOf('@');
                    return atCharIndex > 0 && (atCharIndex + 1 < scopeSettings.AccountInfo.UserName.Length)
                        ? scopeSettings.AccountInfo.UserName.Substring(atCharIndex + 1)
                        : scopeSettings.Name;
                }
                return scopeSettings.Name;
            }
            Trace.TraceInformation("Skipping getting tenant name because of not proper credentials type");
            return scopeSettings.Name;
        }
    }
}
