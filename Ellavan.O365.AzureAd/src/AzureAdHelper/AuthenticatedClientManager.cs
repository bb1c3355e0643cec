// Lost from the tree; written from its callers (the workflow managers and validators): it opens
// the Microsoft Graph connection of a scope item's account through MsGraphConnectionFactory. Here
// (no Microsoft 365 over the internet) the connection fails at run time and the callers' error
// paths run.
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.AzureAd;

namespace Ellavan.O365.AzureAd.AzureAdHelper
{
    public static class AuthenticatedClientManager
    {
        /// <summary>The client of the given application for the scope item's account.</summary>
        public static IAuthenticatedClient CreateAuthenticatedClient(ScopeCommonSettings scopeSettings,
            GraphApiConnectionSettings connectionSettings, ApiEndpointConfig apiEndpointConfig, string cacheFile,
            AzureApplicationType applicationType = AzureApplicationType.AzureAd)
        {
            return MsGraphConnectionFactory.CreateCloudConnectionMs(scopeSettings.AccountInfo, applicationType, apiEndpointConfig, cacheFile);
        }

        /// <summary>
        /// The client of the audit system's (Azure AD) application for the scope item's account.
        /// The flag is the callers' own; the connection is opened the same way either way.
        /// </summary>
        public static IAuthenticatedClient CreateAuditSystemAuthenticatedClient(ScopeCommonSettings scopeSettings,
            GraphApiConnectionSettings connectionSettings, ApiEndpointConfig apiEndpointConfig, string cacheFile,
            bool flag = true)
        {
            return CreateAuthenticatedClient(scopeSettings, connectionSettings, apiEndpointConfig, cacheFile, AzureApplicationType.AzureAd);
        }
    }
}
