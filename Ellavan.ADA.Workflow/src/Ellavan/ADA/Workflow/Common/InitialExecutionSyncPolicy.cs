/*
 * Lets an initial workflow job run only if its instance can be made the single running instance,
 * tracing the attempt and the outcome.
 */
using System;
using System.Diagnostics;

namespace Ellavan.ADA.Workflow.Common
{
    public class InitialExecutionSyncPolicy : ExecutionSyncPolicy
    {
        public InitialExecutionSyncPolicy(string instanceId, Guid containerId)
            : base(instanceId, containerId)
        {
        }

        public override bool TrySynchonizeExecution()
        {
            // This message needs for some scripts, do not remove
            Trace.TraceInformation("Initial workflow job '{0}' is running", Instance.InstanceId);
            // The result is traced and returned unchanged, and false tells the caller this run is
            // not the single instance.
            bool IsInitialSingleInstance = Instance.TryMakeSingleInstance(0);
            Trace.TraceInformation(
                string.Format("Initial workflow job '{0}' single run = {1})", Instance.InstanceId, IsInitialSingleInstance));
            return IsInitialSingleInstance;
        }
    }
}
