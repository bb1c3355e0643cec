/*
 * Runs another collector only while a lock-free policy grants its lock, and otherwise asks for the
 * operation to be rescheduled. When the lock is taken, the call passes straight to the wrapped
 * collector, and the lock is released once that call returns or throws.
 */
using System;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Collect;
using Ellavan.Common.Sit.Collect.Collector;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockFreePolicy;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using Ellavan.Common.Sit.OperationService.Exceptions;

namespace Ellavan.Common.Sit.Manager.Collect
{
    public class LockFreeCollectDecorator : ICollector
    {
        private readonly ICollector _target;
        private readonly ILockFreePolicy _lockFreePolicy;
        private readonly ScheduleOptions _rescheduleOptions;
        private readonly string _rescheduleMessage;
        /// <summary>
        /// Only the target and the policy are checked for null; the reschedule options and message
        /// are stored as given.
        /// </summary>
        public LockFreeCollectDecorator(ICollector target, ILockFreePolicy lockFreePolicy, ScheduleOptions rescheduleOptions, string rescheduleMessage)
        {
            if (target == null) throw new ArgumentNullException("target");
            if (lockFreePolicy == null) throw new ArgumentNullException("lockFreePolicy");

            _target = target;
            _lockFreePolicy = lockFreePolicy;
            _rescheduleOptions = rescheduleOptions;
            _rescheduleMessage = rescheduleMessage;
        }

        public void ExecuteCollect(object configuration, ItemKey itemKey, string tempDirectoryPath, ICollectLog collectLog, ICancellationToken cancellationToken)
        {
            // Stays false unless TryLock succeeds, so the finally block never releases a lock this
            // call did not acquire, even when TryLock throws.
            bool fLocked = false;
            try
            {
                fLocked = _lockFreePolicy.TryLock();
                // A refused lock throws before the target is called, and the finally block then
                // skips Unlock.
                if (!fLocked)
                    throw new RescheduleOperationException(_rescheduleMessage, _rescheduleOptions);

                _target.ExecuteCollect(configuration, itemKey, tempDirectoryPath, collectLog, cancellationToken);
            }
            finally
            {
                if (fLocked)
                    _lockFreePolicy.Unlock();
            }

        }
    }
}
