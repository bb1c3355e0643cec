/*
 * Abstract contract for setting a workflow status, either from a status with a description or from
 * a whole result.
 */
namespace Ellavan.Auditing.Workflow
{
    public abstract class WorkflowResultStatusManager
    {
        public abstract void SetStatus(WorkflowComponentStatus status, string description);
        public abstract void SetStatus(WorkflowComponentExecutionResult result);
    }
}
