/*
 * Starts each component's Run asynchronously through delegate BeginInvoke, then collects outcomes
 * in start order on the calling thread. Results go to componentExecutedCallback, and exceptions
 * from Run, rethrown by EndInvoke, go to errorCallback; a null callback drops that outcome.
 * Execute returns only after every component has finished, unless errorCallback itself throws.
 */
using Ellavan.Common.Services.Threading;
using System;
using System.Collections.Generic;

namespace Ellavan.Auditing.Workflow
{
    public static class WorkflowComponentExecutor
    {
        /// <summary>
        /// Calls all components in parallel.
        /// </summary>
        /// <param name="errorCallback">Allows to handle unhandled component exceptions.</param>
        public static void Execute(
            IEnumerable<WorkflowComponent> components, 
            ICancellationToken cancellationToken,
            Action<WorkflowComponent, WorkflowComponentExecutionResult> componentExecutedCallback,
            Action<WorkflowComponent, Exception> errorCallback)
        {
            var items = new List<ExecutionSlot>();

            //Start all components
            foreach (var processor in components)
            {
                var item = processor;
                // The slot keeps this delegate because EndInvoke must be called on the same
                // delegate that began the call.
                Func<ICancellationToken, WorkflowComponentExecutionResult> caller = item.Run;
                var worker = new ExecutionSlot();
                // All setters run before Add because the list stores a copy of the struct; changes
                // made afterwards would not reach it.
                worker.SetComponent(item);
                worker.SetComponentRun(caller);
                worker.SetAsyncResult(caller.BeginInvoke(cancellationToken, null, null));
                items.Add(worker);
            }

            //End all processor. 
            foreach (var worker in items)
            {
                try
                {
                    // EndInvoke blocks until this component ends, so a slow early component delays
                    // callbacks for faster later ones. An exception thrown by
                    // componentExecutedCallback is caught here too and reported through
                    // errorCallback.
                    var result = worker.GetComponentRun().EndInvoke(worker.GetAsyncResult());
                    if (componentExecutedCallback != null)
                        componentExecutedCallback(worker.GetComponent(), result);
                }
                catch (Exception ex)
                {
                    if (errorCallback != null)
                        errorCallback(worker.GetComponent(), ex);
                }
            }
        }

        private struct ExecutionSlot
        {
            private WorkflowComponent _processor;
            private Func<ICancellationToken, WorkflowComponentExecutionResult> _caller;
            private IAsyncResult _asyncResult;

            internal WorkflowComponent GetComponent() { return _processor; }
            internal void SetComponent(WorkflowComponent component) { _processor = component; }
            internal Func<ICancellationToken, WorkflowComponentExecutionResult> GetComponentRun() { return _caller; }
            internal void SetComponentRun(Func<ICancellationToken, WorkflowComponentExecutionResult> componentRun) { _caller = componentRun; }
            internal IAsyncResult GetAsyncResult() { return _asyncResult; }
            internal void SetAsyncResult(IAsyncResult asyncResult) { _asyncResult = asyncResult; }
        }
    }
}
