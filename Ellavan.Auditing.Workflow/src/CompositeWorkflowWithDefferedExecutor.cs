/*
 * A synchronized executor with two tiers of child executors, regular and deferred, each built once
 * through an abstract factory and cached. Entering takes the base lock, then the regular children,
 * then the deferred ones, all within one timeout. Leaving releases the regular children, then the
 * deferred ones, then the base lock. Execution runs every regular child and afterwards every
 * deferred child, tracing each failure and carrying on; it runs no workflow of its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Common.Services.Threading;

namespace Ellavan.Auditing.Workflow
{
    public abstract class CompositeWorkflowWithDefferedExecutor : SynchronizedExecutor
    {
        /// <summary>
        /// Locks on the instance id built from the item id and the workflow id (written from the
        /// derived executors in 006, 017, 113, which pass those two).
        /// </summary>
        protected CompositeWorkflowWithDefferedExecutor(System.Guid itemId, string workflowId)
            : base(SynchronizedWorkflowExecutor.CreateInstanceId(itemId, workflowId))
        {
        }

        List<SynchronizedExecutor> executors;
        List<SynchronizedExecutor> deferredExeutors;

        private IEnumerable<SynchronizedExecutor> GetExecutors()
        {
            if (executors == null)
            {
                executors = new List<SynchronizedExecutor>();
                executors.AddRange(CreateExecutors());
            }
            return executors;
        }

        private IEnumerable<SynchronizedExecutor> GetDeferredExeutors()
        {
            if (deferredExeutors == null)
            {
                deferredExeutors = new List<SynchronizedExecutor>();
                deferredExeutors.AddRange(CreateDeferredExecutors());
            }
            return deferredExeutors;
        }

        protected sealed override void EnterCore(TimeSpan timeout)
        {
            // Taking the deadline first makes both waits share what is left of the single timeout.
            // The deferred children therefore get only the time that the base lock and the regular
            // children did not use.
            var endTime = DateTime.UtcNow + timeout;

            base.EnterCore(timeout);

            Wait(GetExecutors(), endTime - DateTime.UtcNow);

            Wait(GetDeferredExeutors(), endTime - DateTime.UtcNow);
        }

        protected sealed override void LeaveCore()
        {
            foreach (var executor in GetExecutors())
                executor.Leave();

            foreach (var executor in GetDeferredExeutors())
                executor.Leave();

            base.LeaveCore();
        }

        protected sealed override void ExecuteCore()
        {
            // There is no critical-executor check here: an exception from any child is traced and
            // swallowed, so one failing child does not stop the rest.
            foreach (var executor in GetExecutors())
            {
                try
                {
                    executor.Excecute();
                }
                catch (Exception ex)
                {
                    Trace.TraceError(Resources.Messages.CompositeExecutor_Status_Error_Occured, ex);
                }
            }

            // Deferred children start only after every regular child has finished or failed.
            foreach (var executor in GetDeferredExeutors())
            {
                try
                {
                    executor.Excecute();
                }
                catch (Exception ex)
                {
                    Trace.TraceError(Resources.Messages.CompositeExecutor_Status_Error_Occured, ex);
                }
            }
        }

        protected abstract IEnumerable<SynchronizedExecutor> CreateExecutors();

        protected abstract IEnumerable<SynchronizedExecutor> CreateDeferredExecutors();
    }
}
