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

        // Guid.Equals compares values, so the letter case inside the literal does not matter.
        if (analyzerArguments.AuditSystemId.Equals(new Guid("CDDD5385-665F-4f3f-B533-239E86A4294C")))
        {
            scopeItemExecutionManager = new AdAnalyzerScopeItemExecutionManager(analyzerArguments.ContainerId, analyzerArguments.ScopeItemId, analyzerArguments.ErrorFileName, analyzerArguments.DataCollectionType);
        }
        else if (analyzerArguments.AuditSystemId.Equals(new Guid("4A8C50EC-650B-4576-9C93-E57D8FCB47E2")))
        {
            scopeItemExecutionManager = new GpAnalyzerScopeItemExecutionManager(analyzerArguments.ContainerId, analyzerArguments.ScopeItemId, analyzerArguments.ErrorFileName, analyzerArguments.DataCollectionType);
        }
        else
        {
            Trace.TraceWarning("Unsupported AuditSystemId");
        }

        return scopeItemExecutionManager;
    }
}
