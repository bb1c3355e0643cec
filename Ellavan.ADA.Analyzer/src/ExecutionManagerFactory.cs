using System;
using System.Diagnostics;
using Ellavan.ADA.ActiveDirectory.Workflow;
using Ellavan.ADA.Common;
using Ellavan.ADA.GroupPolicy.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Workflow;

public sealed class ExecutionManagerFactory
{
    /// <summary>
    /// Returns null when the audit system id matches neither GUID below; only a warning is traced
    /// and nothing is thrown.
    /// </summary>
    public IExecutionManager CreateExecutionManager(AnalyzerArguments analyzerArguments)
    {
        ScopeItemWorkflowExecutionManager scopeItemExecutionManager = null;

        // The container workflows of ContainerWorkflowFactory start this exe per scope item with their own
        // audited-system ids (006's and 017's settings), so those are the ids recognised here.
        if (analyzerArguments.AuditSystemId.Equals(Ellavan.ADA.ActiveDirectory.ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid))
        {
            // The parser gives RealTime, Daily or Forced; each manager switches on its own names for them.
            scopeItemExecutionManager = new AdAnalyzerScopeItemExecutionManager(analyzerArguments.ContainerId, analyzerArguments.ScopeItemId, analyzerArguments.ErrorFileName,
                analyzerArguments.DataCollectionType == DataCollectionType.RealTime ? DataCollectionType.RealTime : DataCollectionType.FullCollection);
        }
        else if (analyzerArguments.AuditSystemId.Equals(Ellavan.ADA.GroupPolicy.GroupPolicySettings.GroupPolicyAuditedSystemGuid))
        {
            scopeItemExecutionManager = new GpAnalyzerScopeItemExecutionManager(analyzerArguments.ContainerId, analyzerArguments.ScopeItemId, analyzerArguments.ErrorFileName,
                analyzerArguments.DataCollectionType == DataCollectionType.Daily ? DataCollectionType.FullDataCollect
                : analyzerArguments.DataCollectionType == DataCollectionType.Forced ? DataCollectionType.FullSnapshotCollect : DataCollectionType.NoDataCollect);
        }
        else
        {
            Trace.TraceWarning("Unsupported AuditSystemId");
        }

        return scopeItemExecutionManager;
    }
}
