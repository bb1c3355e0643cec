using System;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// Workitem wrapper that is needed to pass intities created during WorkPlan processing to another steps.
    /// Ecample of usage - ChangeCollection steps in WorkPlans.
    /// Such steps are not expected to receive and return resources.
    /// These steps for example could create ADRetentionCollector.
    /// Because disposing of collectors is needed to flush data in cache to storage, we have to dispose them even if a scope
    /// collection encountered an error.
    /// This wrapper gives a valid List of disposables (eg. collectors) that holds objects to dispose in try-catch block
    /// to the next steps thus we can dispose collector in OnComplete() step.
    /// </summary>
    public class DisposableWorkitem : WorkItem
    {
        private IDisposable _disposableResource;
        private IWorkItem _workItem;
        public DisposableWorkitem(IDisposable disposableResource, IWorkItem workItem)
        {
            _workItem = workItem;
            _disposableResource = disposableResource;
        }

        /// <summary>
        /// The resource is disposed after every call, so a second Process call would run the
        /// wrapped item against an already disposed resource.
        /// </summary>
        public override void Process()
        {
            // The using block disposes the resource even when the wrapped item throws, so
            // collector caches still get flushed after a failed scope.
            using (_disposableResource)
            {
                _workItem.Process();
            }
        }
    }
}
