using Ellavan.Common.Services.Threading;

namespace Ellavan.Auditing.Workflow
{
    public abstract class SynchronizedWorkflowExecutor : SynchronizedExecutor
    {
        /// <summary>
        /// Locks on the instance id built from the item id and the workflow id (written from the
        /// derived executors in 006, 017, 113, which pass those two).
        /// </summary>
        protected SynchronizedWorkflowExecutor(System.Guid itemId, string workflowId)
            : base(SynchronizedWorkflowExecutor.CreateInstanceId(itemId, workflowId))
        {
            Id = itemId;
        }

        /// <summary>The item the executor runs for (017's GpInitialWorkflowExecutor names it in its messages).</summary>
        protected System.Guid Id { get; }

        protected abstract IWorkflow CreateWorkflow();

        protected sealed override void ExecuteCore()
        {
            var workflow = CreateWorkflow();
            workflow.Run();
        }

        /// <summary>
        /// Example: workflowId "W" and itemId g give the handle name built from "W_g".
        /// </summary>
        public static string CreateInstanceId(System.Guid itemId, string workflowId)
        {
            var instanceID = SynchronizationHelper.CreateGlobalWaitHandleName(
                string.Format("{0}_{1}", workflowId, itemId)
            );
            return instanceID;
        }
    }
}
