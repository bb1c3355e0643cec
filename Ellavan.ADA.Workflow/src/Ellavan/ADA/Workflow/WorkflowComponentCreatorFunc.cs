/*
 * Adapts a delegate to IWorkflowComponentCreator, so a function can serve where a creator object
 * is expected.
 */
using System;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.Workflow
{
    public class WorkflowComponentCreatorFunc : IWorkflowComponentCreator
    {
        private readonly Func<WorkflowComponent> func;

        public WorkflowComponentCreatorFunc(Func<WorkflowComponent> func)
        {
            this.func = func;
        }

        public WorkflowComponent Create()
        {
            // Runs the stored function anew on each call; whether components are shared depends on
            // that function.
            return func();
        }
    }
}
