/*
 * Decorator that runs another work item through SynchronizationHelper.SynchronousRun, using a
 * global wait handle name built from the given synchronization name, so wrappers given the same
 * name use the same handle name. throwOnError is passed through unchanged. With no wrapped item,
 * Process does nothing and Name is null.
 */
using Ellavan.Common.Services.Threading;

namespace Ellavan.Auditing.Workflow
{
    public class SynchronizedWorkItem : IWorkItem
    {
        private readonly IWorkItem _workItem;
        private readonly string _synchronizationName;
        private readonly bool _throwOnError;

        public SynchronizedWorkItem(IWorkItem workItem, string synchronizationName, bool throwOnError = false)
        {
            _workItem = workItem;
            _synchronizationName = synchronizationName;
            _throwOnError = throwOnError;
        }

        #region IWorkItem Members

        public void Process()
        {
            if (_workItem == null)
                return;
            SynchronizationHelper.SynchronousRun(_workItem.Process, SynchronizationHelper.CreateGlobalWaitHandleName(_synchronizationName), _throwOnError);
        }

        public string Name => _workItem == null ? null : _workItem.Name;

        #endregion IWorkItem Members
    }
}
