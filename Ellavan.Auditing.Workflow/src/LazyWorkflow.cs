/*
 * Defers building the workflow until Run is first called, then reuses that same instance for later
 * runs.
 */
namespace Ellavan.Auditing.Workflow
{
    public class LazyWorkflow : IWorkflow
    {
        private readonly IWorkflowFactory workflowFactory;
        private IWorkflow workflow;

        public LazyWorkflow(IWorkflowFactory workflowFactory)
        {
            this.workflowFactory = workflowFactory;
        }

        protected IWorkflow Workflow
        {
            // If the factory returns null, the next access calls it again.
            get { return this.workflow ?? (this.workflow = this.workflowFactory.CreateWorkflow()); }
        }

        public void Run()
        {
            this.Workflow.Run();            
        }
    }
}
