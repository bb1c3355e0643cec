/*
 * Runs the Teams workflow for one scope item. It builds its configuration from the scope and item
 * ids and creates the composite executor only when the Teams license check passes.
 */
using System;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.Workflow;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.O365.AzureAdResources;

internal sealed class TeamsScopeWorkflow : MsTeamsScopeItemWorkflow
{
    private readonly bool m_IsLiveProcessing;

    public TeamsScopeWorkflow(Guid scopeId, Guid scopeItemId, bool isLiveProcessing = true)
        : base(new ScopeWorkflowConfiguration(scopeId, scopeItemId)) 
    {
        m_IsLiveProcessing = isLiveProcessing;
    }

    protected override SynchronizedExecutor CreateExecutor()
    {
        LicenseVerifier verifier = new LicenseVerifier();
        if (verifier.CheckLicense(new Guid(CollectorResources.MsTeamsAuditedSystemGuid)))
        {
            return new TeamsCompositeWorkflowExecutor(WorkflowConfiguration, m_IsLiveProcessing);
        }
        else
        {
            // When the license check fails, the workflow gets a null executor.
            return null;
        }
    }
}
