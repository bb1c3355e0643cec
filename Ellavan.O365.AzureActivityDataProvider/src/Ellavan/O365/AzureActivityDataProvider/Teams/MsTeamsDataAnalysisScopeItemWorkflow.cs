/*
 * Creates the Teams data-analysis executor for a container and scope item, but only when the Teams
 * audited system is licensed.
 */
using System;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.O365.AzureAd.Workflow;
using Ellavan.O365.AzureAdResources;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public class MsTeamsDataAnalysisScopeItemWorkflow : MsTeamsScopeItemWorkflow
    {
        // As its sibling MsTeamsDataCollectionScopeItemWorkflow (102): the base takes the
        // configuration of the container and scope item.
        public MsTeamsDataAnalysisScopeItemWorkflow(Guid containerId, Guid scopeItemId)
            : base(new Office365WorkflowConfiguration(containerId, scopeItemId))
        {
        }

        /// <summary>
        /// Returns null when the license check fails. Otherwise it builds the executor from the
        /// settings and logger of the base's configuration, and the cast to
        /// AzureAdWorkflowConfiguration throws InvalidCastException if that configuration is of
        /// another type.
        /// </summary>
        protected override SynchronizedExecutor CreateExecutor()
        {
            var licenseVerifier = new LicenseVerifier();
            if (licenseVerifier.CheckLicense(new Guid(CollectorResources.MsTeamsAuditedSystemGuid)))
            {
                var configuration = (AzureAdWorkflowConfiguration)WorkflowConfiguration;
                return new MsTeamsDataAnalysisWorkflowExecutor(configuration.Configuration, configuration.Logger);
            }

            return null;
        }
    }
}
