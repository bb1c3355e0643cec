/*
 * Scope-item workflow for the Azure AD diff query. It builds its executor only when the Azure AD
 * license check passes. It loads the collector settings for the scope item from the short-term
 * archive path. It then passes those settings, the scope configuration and the logger to a
 * DiffQueryWorkflowExecutor.
 */
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class DiffQueryScopeItemWorkflow : AzureAdScopeItemWorkflow
    {
        public DiffQueryScopeItemWorkflow(AzureAdWorkflowConfiguration configuration)
            : base(configuration)
        {
        }

        protected override SynchronizedExecutor CreateExecutor()
        {
            // The license is checked each time an executor is created, using the Azure AD audited
            // system id.
            bool hasLicense = new LicenseVerifier().CheckLicense(AzureAdConfigurationProvider.AzureAdAuditedSystemGuid);
            if (!hasLicense)
            {
                // Without a license, no executor is built and null is returned.
                return null;
            }
            // Reading Configuration and Logger here may load the settings and build the loggers on
            // first use.
            AzureAdCollectorSettings collectorSettings = AzureAdCollectorSettingsManager.GetSettings(WorkflowConfiguration.Configuration.ScopeSettings.Id, WorkflowConfiguration.Configuration.CommonSettings.AuditArchive.ShortTermArchivePath);
            var executor = new DiffQueryWorkflowExecutor(WorkflowConfiguration.Configuration, collectorSettings, WorkflowConfiguration.Logger);
            return executor;
        }
    }
}
