/*
 * Gets a usable scope name for an Azure AD scope from the stored tenant name, then from a utility
 * service asked to resolve it, and finally from the scope name itself. The whole lookup runs
 * inside a SingleInstance keyed by the scope id.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Security;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.Utils;

namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// External access for ScopeNamingHandler to make it possible to use as an utility.
    /// </summary>
    public class AzureAdScopeNamingHandlerExternal : AzureAdScopeNamingHandler
    {
        public AzureAdScopeNamingHandlerExternal(string shortTermArchivePath)
            : base(shortTermArchivePath)
        {
        }

        /// <summary>
        /// Defines valid scope name from Azure AD Tenant.
        /// </summary>
        /// <param name="scopeSettings"></param>
        /// <returns></returns>
        public override string GetValidScopeName(ScopeCommonSettings scopeSettings)
        {
            var resolver = GetResolver(scopeSettings); 

            const string exeName = "AuditArchiveService.exe";

            // The instance name combines a SHA1 hash of the service executable name with the scope
            // id, so each scope gets its own name.
            using (var singleInstance =
                new SingleInstance(string.Format(@"EllavanSingleInstanceMutex.{0}.{1}",
                    Hash.CreateSHA1Hash(exeName), scopeSettings.Id)))
            {
                singleInstance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);

                var tenantName = resolver.GetTenantName();

                if (String.IsNullOrEmpty(tenantName))
                {
                    try
                    {
                        // The resolve runs out of process as the service's ResolveTenantName
                        // command; any status other than Completed becomes an exception so it
                        // takes the logging path below.
                        if (UtilityServiceClient.Execute(scopeSettings.ContainerId, scopeSettings.Id, UtilityServiceClient.ResolveTenantNameCommand, 180000) !=
                            WorkflowComponentStatus.Completed)
                            throw new ApplicationException("Unable to get Tenant ID via service");

                        tenantName = resolver.GetTenantName();
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Can't auto-resolve AzureAd tenant name to use as validScopeName: {0}",
                            ex.Message);
                        // Even after a failure the resolver is read once more, so a name that
                        // became available meanwhile is still used.
                        tenantName = resolver.GetTenantName();
                    }
                }

                if (string.IsNullOrEmpty(tenantName))
                {
                    tenantName = GetScopeNameFromUpn(scopeSettings);
                }

                return tenantName;
            }
        }
    }
}
