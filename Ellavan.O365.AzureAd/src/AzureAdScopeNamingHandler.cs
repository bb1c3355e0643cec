using System;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.AzureAd;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.Services.Security;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;

namespace Ellavan.O365.AzureAd
{
    public class AzureAdScopeNamingHandler : ScopeNamingHandler
    {
        private readonly RepositoryAzureAdPathManager _pathManager;

        public AzureAdScopeNamingHandler(string shortTermArchivePath)
        {
            _pathManager = new RepositoryAzureAdPathManager(shortTermArchivePath);
        }

        /// <summary>
        /// Defines valid scope name from Azure AD Tenant.
        /// </summary>
        /// <param name="scopeSettings"></param>
        /// <returns></returns>
        public override string GetValidScopeName(ScopeCommonSettings scopeSettings)
        {
            // The cached tenant name is tried first so a live directory call is made only when
            // nothing has been resolved yet.
            var resolver = GetResolver(scopeSettings);
            var tenantName = resolver.GetTenantName();

            // Try to get clean (not perverted by arbitrary public DomainName attribute set) tenant name
            // using freshly retrieved organization data
            if (String.IsNullOrEmpty(tenantName))
            {
                // Failure to reach the directory is logged and swallowed, so naming falls through
                // to the name-based fallback instead of failing.
                try
                {
                    tenantName = ResolveTenantName(resolver, scopeSettings);
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"Can't auto-resolve AzureAd tenant name to use as validScopeName: {ex.Message}");
                }
            }

            // Reached both when the live lookup threw and when it returned an empty name.
            if (string.IsNullOrEmpty(tenantName))
            {
                tenantName = GetScopeNameFromUpn(scopeSettings);
            }

            return tenantName;
        }

        /// <summary>
        /// 105's ResolveTenantName command: runs the resolve step for the plan's item, so the name is
        /// stored where the resolver reads it. 105 calls it by name (102 references 105 for its clients).
        /// </summary>
        public static string ResolveTenantName(Guid planId, Guid scopeId)
        {
            var settings = new AzureAdConfigurationProvider(planId, scopeId).GetConfiguration();
            var handler = new AzureAdScopeNamingHandler(settings.CommonSettings.AuditArchive.ShortTermArchivePath);
            return handler.ResolveTenantName(handler.GetResolver(settings.ScopeSettings), settings.ScopeSettings);
        }

        private string ResolveTenantName(AccountTenantResolver resolver, ScopeCommonSettings scopeSettings)
        {
            var apiEndpointConfig = ApiEndpointConfigFactory.Create(_pathManager.GetAuditSystemPath(), scopeSettings.Id);
            return resolver.ResolveTenantName(
                        AuthenticatedClientManager.CreateAuditSystemAuthenticatedClient(
                            scopeSettings,
                            GraphApiConnectionSettings.Default(),
                            apiEndpointConfig,
                            _pathManager.GetConnectionCacheFile(),
                            false));
        }

        protected AccountTenantResolver GetResolver(ScopeCommonSettings scopeSettings)
        {
            var shortTermArchivePath = _pathManager.GetAuditSystemPath();
            return new AccountTenantResolver(scopeSettings, shortTermArchivePath);
        }

        /// <summary>
        /// Returns the domain part of the scope name when it is a UPN, otherwise the scope name itself.
        /// </summary>
        /// <param name="scopeSettings"></param>
        /// <returns></returns>
        protected string GetScopeNameFromUpn(ScopeCommonSettings scopeSettings)
        {
            if (scopeSettings.Name.Contains('@'))
            {
                // Only the first '@' splits, so "a@b@c" yields "b@c".
                return scopeSettings.Name.Substring(scopeSettings.Name.IndexOf('@') + 1);
            }

            return scopeSettings.Name;
        }
    }
}
