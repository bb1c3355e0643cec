/*
 * A synchronized executor that, once it holds its own lock, also acquires a set of child
 * executors, runs them in order and then runs a workflow. Derived classes supply the children and
 * the workflow. The children are created once and cached, so entering, executing and leaving all
 * act on the same instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Common.Services.Threading;

namespace Ellavan.Auditing.Workflow
{
    public abstract class CompositeWorkflowExecutor : SynchronizedExecutor
    {
        /// <summary>
        /// Locks on the instance id built from the item id and the workflow id (written from the
        /// derived executors in 006, 017, 113, which pass those two).
        /// </summary>
        protected CompositeWorkflowExecutor(System.Guid itemId, string workflowId)
            : base(SynchronizedWorkflowExecutor.CreateInstanceId(itemId, workflowId))
        {
        }

        List<SynchronizedExecutor> executors;

        protected IEnumerable<SynchronizedExecutor> Executors
        {
            get
            {
                if (executors == null)
                {
                    executors = new List<SynchronizedExecutor>();
                    executors.AddRange(CreateExecutors());
                }
                return executors;
            }
        }

        protected sealed override void EnterCore(TimeSpan timeout)
        {
            // The deadline is fixed before the base lock is taken, so the children get only what
            // remains of the one timeout; for example, 30 s in total with 10 s spent on the base
            // lock leaves about 20 s.
            var endTime = DateTime.UtcNow + timeout;

            base.EnterCore(timeout);

            Wait(Executors, endTime - DateTime.UtcNow);
        }

        protected sealed override void LeaveCore()
        {
            // Children are released before the base lock, the reverse of the order in EnterCore.
            foreach (var executor in Executors)
                executor.Leave();

            base.LeaveCore();
        }

        protected sealed override void ExecuteCore()
        {
            foreach (var executor in Executors)
            {
                try
                {
                    executor.Excecute();
                }
                catch (Exception ex)
                {
                    Trace.TraceError(Resources.Messages.CompositeExecutor_Status_Error_Occured, ex);
                    // A failure in a non-critical child is only traced and the loop moves on. A
                    // critical child rethrows, which skips the remaining children and the
                    // workflow.
                    if (executor.IsCriticalExecutor)
                    {
                        Trace.TraceWarning(Resources.Messages.CompositeExecutor_ThrowingException + executor.GetType().Name +
                                          Resources.Messages.CompositeExecutor_ExecutorMarkedAsCritical);
                        throw;
                    }
                }
            }

            CreateWorkflow().Run();
        }

        protected abstract IEnumerable<SynchronizedExecutor> CreateExecutors();

        protected abstract IWorkflow CreateWorkflow();
    }
}
