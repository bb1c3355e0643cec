// Missing from the tree; written from its callers (CompositeWorkflowExecutor,
// CompositeWorkflowWithDefferedExecutor, CompositeExecutorHelper, ComponentsExecutionResultHelper):
// the trace and status texts of the composite executors.
namespace Ellavan.Auditing.Workflow.Resources
{
    internal static class Messages
    {
        /// <summary>Formatted with the time the activity was processed.</summary>
        internal static string CompositeExecutor_YesterdaysActivity_Processed => "Yesterday's activity was processed on {0}.";

        /// <summary>Formatted with the exception.</summary>
        internal static string CompositeExecutor_Status_Error_Occured => "An error occurred while executing: {0}";

        /// <summary>Followed by the executor's type name and CompositeExecutor_ExecutorMarkedAsCritical.</summary>
        internal static string CompositeExecutor_ThrowingException => "Throwing the exception on, because the executor ";

        internal static string CompositeExecutor_ExecutorMarkedAsCritical => " is marked as critical.";
    }
}
