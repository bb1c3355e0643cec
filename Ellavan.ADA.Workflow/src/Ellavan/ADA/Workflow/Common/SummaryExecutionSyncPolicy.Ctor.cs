// The other half of SummaryExecutionSyncPolicy, missing from the tree; written from its callers
// (006, 015, 017 and its own four-argument constructor): the constructor without a timeout.
using System;

namespace Ellavan.ADA.Workflow.Common
{
    public partial class SummaryExecutionSyncPolicy
    {
        /// <summary>No timeout: TrySynchonizeExecution waits the helper's default way.</summary>
        public SummaryExecutionSyncPolicy(string instanceId, Guid containerId)
            : base(instanceId, containerId)
        {
        }
    }
}
