using System;

namespace Ellavan.Auditing.Workflow
{
    /// <summary>
    /// Serializable so the status can be stored and restored with collection results.
    /// </summary>
    [Serializable]
    public enum WorkflowComponentStatus
    {
        /// <summary>
        /// Member order fixes the underlying values, so reordering changes any persisted numbers.
        /// </summary>
        RunInProgress,
        Completed,
        Failed,
        CompletedPartially
    }
}
