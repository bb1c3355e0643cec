/*
 * Synchronization policy that, when built with a timeout, passes that timeout and the throw flag
 * to the single-instance check; otherwise it uses the check's one-argument form.
 */
using System;

namespace Ellavan.ADA.Workflow.Common
{
    public partial class SummaryExecutionSyncPolicy : ExecutionSyncPolicy
    {
        /// <summary>
        /// Null unless the four-argument constructor set it; that null selects the overload without
        /// a timeout.
        /// </summary>
        private TimeSpan? timeout;
        private bool throwException;

        public SummaryExecutionSyncPolicy(string instanceId, Guid containerId, TimeSpan timeout, bool throwException)
            : this(instanceId, containerId)
        {
            Timeout = timeout;
            ThrowException = throwException;
        }

        private TimeSpan? Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                timeout = value;
            }
        }

        private bool ThrowException
        {
            get
            {
                return throwException;
            }
            set
            {
                throwException = value;
            }
        }

        public override bool TrySynchonizeExecution()
        {
            if (Timeout.HasValue)
                return SummaryContainerHelper.EnsureSingleInstance(Instance, Timeout.Value, ThrowException);
            // Reached when the policy was built through the two-argument constructor alone.
            return SummaryContainerHelper.EnsureSingleInstance(Instance);
        }
    }
}
