/*
 * Maps one-to-one, in both directions, between the workflow status enum and the common component
 * execution state, so each of the four shared states survives a round trip unchanged.
 */
using System;

namespace Ellavan.Auditing.Workflow
{
    public static class WorkflowComponentStatusConverter
    {
        /// <summary>
        /// The enum's aliases share values, so Success or Error land in the Completed or Failed
        /// case. Interrupted, value 4, matches no case and throws ArgumentOutOfRangeException, as
        /// does any other unlisted number.
        /// </summary>
        public static Ellavan.Common.ComponentStatus.ComponentExecutionState Convert(WorkflowComponentStatus status)
        {
            switch (status)
            {
                case WorkflowComponentStatus.Completed:
                    return Ellavan.Common.ComponentStatus.ComponentExecutionState.Completed;
                case WorkflowComponentStatus.CompletedPartially:
                    return Ellavan.Common.ComponentStatus.ComponentExecutionState.CompletedPartially;
                case WorkflowComponentStatus.Failed:
                    return Ellavan.Common.ComponentStatus.ComponentExecutionState.Failed;
                case WorkflowComponentStatus.RunInProgress:
                    return Ellavan.Common.ComponentStatus.ComponentExecutionState.RunInProgress;
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }

        /// <summary>
        /// Any execution state beyond these four throws; for each of the four, Convert(Convert(x))
        /// gives back x.
        /// </summary>
        public static WorkflowComponentStatus Convert(Ellavan.Common.ComponentStatus.ComponentExecutionState status)
        {
            switch (status)
            {
                case Ellavan.Common.ComponentStatus.ComponentExecutionState.Completed:
                    return WorkflowComponentStatus.Completed;
                case Ellavan.Common.ComponentStatus.ComponentExecutionState.CompletedPartially:
                    return WorkflowComponentStatus.CompletedPartially;
                case Ellavan.Common.ComponentStatus.ComponentExecutionState.Failed:
                    return WorkflowComponentStatus.Failed;
                case Ellavan.Common.ComponentStatus.ComponentExecutionState.RunInProgress:
                    return WorkflowComponentStatus.RunInProgress;
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }
    }
}
