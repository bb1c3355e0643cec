/*
 * Builds the snapshot executor for one scope item when the tenant holds either an Azure AD or a
 * Teams auditing license, and returns null otherwise. It uses the snapshot-specific workflow
 * configuration. The error file name given to the constructor is handed on to the composite
 * executor.
 */
using System;
using System.Diagnostics;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class SnapshotScopeItemWorkflow : AzureAdScopeItemWorkflow
    {
        private readonly string _errorFileName;

        public SnapshotScopeItemWorkflow(Guid containerId, Guid scopeItemId, string errorFileName)
            : base(new AzureAdSnapshotWorkflowConfiguration(containerId, scopeItemId))
        {
            _errorFileName = errorFileName;
        }

        protected override SynchronizedExecutor CreateExecutor()
        {
            var licenseVerifier = new LicenseVerifier();

            Trace.TraceInformation("Verifical license for AAD snapshots");
            // Azure AD is checked first, and the Teams check runs only when that check fails, so
            // either license is enough.
            bool isLicensed = licenseVerifier.CheckLicense(AzureAdConfigurationProvider.AzureAdAuditedSystemGuid);
            if (!isLicensed)
            {
                Trace.TraceInformation("Verifical license for Teams snapshots");
                isLicensed = licenseVerifier.CheckLicense(AzureAdConfigurationProvider.TeamsAuditedSystemGuid);
            }

            if (isLicensed)
            {
                // Unlike the real-time path, collector settings are loaded with an
                // AzureAdTenantRepositoryMapper built on the same short-term archive path.
                var collectorSettings =
                    AzureAdCollectorSettingsManager.GetSettings(WorkflowConfiguration.Configuration.ScopeSettings.Id,
                        WorkflowConfiguration.Configuration.CommonSettings.AuditArchive.ShortTermArchivePath,
                        new AzureAdTenantRepositoryMapper(WorkflowConfiguration.Configuration.CommonSettings.AuditArchive.ShortTermArchivePath));
                return new SnapshotCompositeExecutor(WorkflowConfiguration.Configuration,
                        collectorSettings, WorkflowConfiguration.Logger, _errorFileName);
            }
            return null;
        }
    }
}
