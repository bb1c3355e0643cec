/*
 * Scope item workflow that creates the Graph API logons executor for one container and scope item.
 * The executor is built only when the license check for the Azure AD audited system passes. The
 * collector settings are then loaded for the scope from the short-term archive, and longCollect is
 * passed through. Without a license, CreateExecutor returns null.
 */
using System;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Common.Services.Threading;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class GraphApiLogonsScopeItemWorkflow : AzureAdScopeItemWorkflow
    {
        private readonly bool _longCollect;
        public GraphApiLogonsScopeItemWorkflow(Guid containerId, Guid scopeItemId, bool longCollect)
            : base(new AzureAdWorkflowConfiguration(containerId, scopeItemId))
        {
            _longCollect = longCollect;
        }

        protected override SynchronizedExecutor CreateExecutor()
        {
            LicenseVerifier licenseVerifier = new LicenseVerifier();
            if (licenseVerifier.CheckLicense(AzureAdConfigurationProvider.AzureAdAuditedSystemGuid))
            {
                var collectorSettings = AzureAdCollectorSettingsManager.GetSettings(WorkflowConfiguration.Configuration.ScopeSettings.Id,
                    WorkflowConfiguration.Configuration.CommonSettings.AuditArchive.ShortTermArchivePath);

                return new GraphApiLogonsWorkflowExecutor(WorkflowConfiguration.Configuration, collectorSettings, WorkflowConfiguration.Logger, _longCollect);
            }

            return null;
        }
    }
}
