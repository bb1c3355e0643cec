/*
 * Builds the real-time collection executor for one Azure AD scope item. It does so only when the
 * license check for the Azure AD audited system passes; otherwise CreateExecutor returns null and
 * no executor is created.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class RealTimeScopeItemWorkflow : AzureAdScopeItemWorkflow
    {
        public RealTimeScopeItemWorkflow(System.Guid containerId, System.Guid scopeItemId)
            : base(new AzureAdWorkflowConfiguration(containerId, scopeItemId))
        {
        }

        protected override SynchronizedExecutor CreateExecutor()
        {
            var licenseVerifier = new LicenseVerifier();
            if (licenseVerifier.CheckLicense(AzureAdConfigurationProvider.AzureAdAuditedSystemGuid))
            {
                // Collector settings are looked up by scope item id and short-term archive path,
                // then wrapped in RealTimeCollectionSettings without setting
                // SummaryDataCollection, unlike the reporting executor, which turns it on.
                var settings =
                    AzureAdCollectorSettingsManager.GetSettings(WorkflowConfiguration.Configuration.ScopeSettings.Id,
                        WorkflowConfiguration.Configuration.CommonSettings.AuditArchive.ShortTermArchivePath);
                return new RealTimeWorkflowExecutor(WorkflowConfiguration.Configuration,
                    new RealTimeCollectionSettings(settings), WorkflowConfiguration.Logger);
            }

            return null;
        }
    }
}
