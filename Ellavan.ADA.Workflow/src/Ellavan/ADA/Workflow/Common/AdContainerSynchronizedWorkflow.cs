/*
 * Container workflow that delegates execution synchronization to a policy object:
 * TrySynchronizeExecution asks the policy, and Leave disposes it. Both overrides are sealed, so
 * subclasses cannot change this pairing.
 */
using System;

namespace Ellavan.ADA.Workflow.Common
{
    public class AdContainerSynchronizedWorkflow : AdContainerCommonWorkflow
    {
        private readonly ExecutionSyncPolicy policy;

        public AdContainerSynchronizedWorkflow( Guid containerId, Guid auditedSystemId, string subsystemName, string statusDirectory, TimeSpan timeout, ExecutionSyncPolicy policy )
            : base( containerId, auditedSystemId, subsystemName, statusDirectory, timeout )
        {
            this.policy = policy;
        }

        protected sealed override bool TrySynchronizeExecution()
        {
            return this.policy.TrySynchonizeExecution();
        }

        protected sealed override void Leave()
        {
            this.policy.Dispose();
        }
    }
}
