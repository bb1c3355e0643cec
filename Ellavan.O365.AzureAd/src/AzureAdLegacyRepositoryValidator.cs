/*
 * Decides whether a scope's stored data counts as a legacy repository. A scope qualifies only when
 * the configuration holds exactly one scope, that scope is the one asked about, and a data folder
 * for its container exists under the management API path. The tenant name comes from the
 * resolver's stored value or, failing that, is resolved through an authenticated client; a failed
 * resolve is traced and leads to false. With a tenant name available, the result is true when no
 * tenant file is stored yet or when the stored name matches the resolved one.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.AzureAd;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.Services;

using System;
using System.Diagnostics;
using System.IO;
using Ellavan.O365.AzureAd.AzureAdHelper;

namespace Ellavan.O365.AzureAd
{
    internal class AzureAdLegacyRepositoryValidator : LegacyRepositoryValidator

    {
        private readonly string _tempFolder;

        public AzureAdLegacyRepositoryValidator(string tempFolder)
        {
            _tempFolder = tempFolder;
        }

        public override bool IsLegacyRepository(ScopeCommonSettings scope, CommonContainerConfiguration containerConfiguration)
        {
            // An empty configuration or one with several scopes is never treated as legacy.
            if (containerConfiguration.ScopeCommonSettings.Count != 1)
            {
                return false;
            }

            if (containerConfiguration.ScopeCommonSettings[0].Id == scope.Id)
            {
                var pathManager = new RepositoryAzureAdPathManager(_tempFolder);
                string temporalFileStorageRootPath = pathManager.GetManagementApiPath();
                // ToString("B") gives the braced form, 32 hex digits in hyphenated groups inside
                // braces, so the folder name includes the braces.
                string scopeDataPath = Path.Combine(temporalFileStorageRootPath, scope.ContainerId.ToString("B"));

                if (Directory.Exists(scopeDataPath))
                {
                    ApiEndpointConfig apiEndpointConfig = ApiEndpointConfigFactory.Create(pathManager.GetAuditSystemPath(), scope.Id);
                    var resolver = new AccountTenantResolver(scope, pathManager.GetAuditSystemPath());
                    string tenantName = resolver.GetTenantName();
                    // Resolves online only when the resolver has no stored name. Any exception is
                    // traced and leaves tenantName empty, which falls through to false.
                    if (string.IsNullOrEmpty(tenantName))
                    {
                        try
                        {
                            tenantName = resolver.ResolveTenantName(
                                AuthenticatedClientManager.CreateAuditSystemAuthenticatedClient(scope, GraphApiConnectionSettings.Default(), apiEndpointConfig, pathManager.GetConnectionCacheFile(), false));
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError("Retrieve Tenant Name Failed. {0}", ex.Message);
                        }
                    }

                    if (!string.IsNullOrEmpty(tenantName))
                    {
                        var storage = new TenantStorage(Path.Combine(scopeDataPath, TenantStorage.DefaultFileName));
                        Tenant tenanat = storage.GetTenant();

                        // A missing tenant file counts as legacy. Otherwise the stored name must
                        // match the resolved one through EqualsOrdinalIgnoreCase, so a stored
                        // ALPHA and a resolved alpha give true.
                        return tenanat == null || tenanat.Name.EqualsOrdinalIgnoreCase(tenantName);
                    }
                }
            }

            return false;
        }
    }
}
