/*
 * Declares a creator that returns a workflow component.
 */
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.Workflow
{
    public interface IWorkflowComponentCreator
    {
        WorkflowComponent Create();
    }
}
