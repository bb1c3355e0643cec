/*
 * Chooses the container-level workflow for an analyzer run from the audited system id and the data
 * collection type. Active Directory and Group Policy each get a summary workflow for SummaryMode
 * or IncrementalSummaryMode and a real-time workflow for any other type.
 */
using System;
using Ellavan.ADA.ActiveDirectory.Workflow;
using Ellavan.ADA.GroupPolicy.Workflow;
using Ellavan.Auditing.Workflow;
using Ellavan.ADA.Common;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.GroupPolicy;

public sealed class ContainerWorkflowFactory
{
    public static ContainerWorkflowExecutionManager CreateContainerWorkflow(AnalyzerArguments analyzerArguments, TimeSpan managedTimeout)
    {
        // Checked before any property is read, so a null argument fails with the argument name.
        if (analyzerArguments == null)
        {
            throw new ArgumentNullException("analyzerArguments");
        }

        // Both summary modes share one workflow class per system, so the type itself is passed on;
        // the real-time workflows receive no type.
        bool isSummaryMode = analyzerArguments.DataCollectionType == DataCollectionType.SummaryMode ||
                                analyzerArguments.DataCollectionType == DataCollectionType.IncrementalSummaryMode;

        if (analyzerArguments.AuditSystemId == ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid)
        {
            return isSummaryMode ?
                new AdSummaryContainerWorkflow(analyzerArguments.ContainerId, "Summary (ActiveDirectory)", managedTimeout, analyzerArguments.DataCollectionType) :
                new AdRealTimeContainerWorkflow(analyzerArguments.ContainerId, "Real-time (ActiveDirectory)", managedTimeout);
        }

        if (analyzerArguments.AuditSystemId == GroupPolicySettings.GroupPolicyAuditedSystemGuid)
        {
            return isSummaryMode ?
                new GpSummaryAnalyzerContainerWorkflow(analyzerArguments.ContainerId, "Summary (GroupPolicy)", managedTimeout, analyzerArguments.DataCollectionType) :
                new GpRealTimeContainerWorkflow(analyzerArguments.ContainerId, "Real-time (GroupPolicy)", managedTimeout);
        }

        // Any other audited system id ends here, so callers get an exception instead of a null
        // workflow.
        throw new ArgumentException("Audited system GUID is unknown");
    }
}
