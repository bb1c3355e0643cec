/*
 * Base for operations that must not run concurrently across processes, each guarded by a
 * SingleInstance global mutex named from the instance ID. The expected sequence is Enter or
 * TryEnter, then Excecute, then Leave. Leave disposes the SingleInstance, which releases the mutex
 * if it was acquired; after that, any further Enter throws because the instance is disposed. The
 * static Wait and Wait2 take ownership of several executors' mutexes until all are held or the
 * timeout runs out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ellavan.Common.Services.Time;

namespace Ellavan.Common.Services.Threading {
    public abstract class SynchronizedExecutor {
        private readonly SingleInstance _singleInstance;

        protected SynchronizedExecutor(string instanceId) {
            _singleInstance = new SingleInstance(instanceId);
        }

        /// <summary>
        /// Overriden by derived classes if they execute critical section of code or operation e.g. database upgrade
        /// </summary>
        public virtual bool IsCriticalExecutor => false;

        public void Enter() {
            // The default wait is 24 hours.
            Enter(TimeSpan.FromHours(24));
        }

        public void Enter(TimeSpan timeout) {
            EnterCore(timeout);
        }

        public bool TryEnter(TimeSpan timeout) {
            return TryEnterCore(timeout);
        }

        protected virtual void EnterCore(TimeSpan timeout) {
            TraceHelper.TraceDebug("Enter " + _singleInstance.InstanceId +
                                   " - start waiting for internal single instance synchronization.");
            // False means the mutex was still held elsewhere when the timeout elapsed.
            if (!_singleInstance.TryMakeSingleInstance(timeout)) {
                throw new TimeoutException("Timeout on waitting for execution of the operation - " +
                                           _singleInstance.InstanceId + " is already executing.");
            }

            TraceHelper.TraceDebug("Enter " + _singleInstance.InstanceId +
                                   " - end waiting for internal single instance synchronization.");
        }

        protected virtual bool TryEnterCore(TimeSpan timeout) {
            TraceHelper.TraceDebug("TryEnter " + _singleInstance.InstanceId +
                                   " - start waiting for internal single instance synchronization.");
            var entered = _singleInstance.TryMakeSingleInstance(timeout);
            TraceHelper.TraceDebug(
                $"TryEnter {_singleInstance.InstanceId} - end waiting for internal single instance synchronization: {entered}.");
            return entered;
        }

        public void Excecute() {
            ExecuteCore();
        }

        /// <summary>
        /// Empty by default; derived classes put the guarded work here.
        /// </summary>
        protected virtual void ExecuteCore() {
        }

        public void Leave() {
            LeaveCore();
        }

        protected virtual void LeaveCore() {
            // Disposing releases the mutex only when a TryMakeSingleInstance call succeeded, then
            // closes the handle.
            _singleInstance.Dispose();
        }

        /// <summary>
        /// Polls in passes: each pass tries every remaining executor for up to one second and drops
        /// those it enters. The deadline is checked only between passes, so one pass over n busy
        /// executors can run about n seconds past it. For example, 3 executors with a 2-second
        /// timeout may take 3 seconds before the loop stops. Entered executors stay owned until
        /// their Leave.
        /// </summary>
        public static void Wait(IEnumerable<SynchronizedExecutor> syncExecutors, TimeSpan timeout) {
            var executors = new List<SynchronizedExecutor>(syncExecutors);
            var global = DateTime.UtcNow.Add(timeout);
            var interval = TimeSpan.FromSeconds(1);

            while (executors.Count > 0 && DateTime.UtcNow < global) {
                // Walks backwards so RemoveAt does not shift the executors not yet visited in this
                // pass.
                for (var i = executors.Count - 1; i >= 0; i--) {
                    if (executors[i].TryEnter(interval)) {
                        Trace.TraceInformation("Waiting is finished for executor - {0}.", executors[i].GetType().Name);
                        executors.RemoveAt(i);
                    }
                }
            }

            // The loop ends when every executor is entered or the deadline has passed, so only
            // executors that are still left mean a timeout.
            if (executors.Count > 0) {
                throw new TimeoutException("Global timeout reached.");
            }
        }

        public static void Wait2(IEnumerable<SynchronizedExecutor> syncExecutors, TimeSpan timeout) {
            var executors = new List<SynchronizedExecutor>(syncExecutors);
            // The timeout is truncated to whole milliseconds; for example, 2.5 seconds becomes
            // 2500.
            var tracker = new TimeoutTracker((int)timeout.TotalMilliseconds);
            // Reading WaitHandle creates each executor's mutex on first use. handles and executors
            // are parallel lists with matching indexes.
            var handles = executors.Select(_ => _._singleInstance.WaitHandle).ToList();

            while (handles.Count != 0) {
                if (tracker.IsExpired) {
                    throw new TimeoutException("Global timeout reached.");
                }

                tracker.Start();
                int index;
                try {
                    // WaitAny returns the index of one signaled handle and, for a mutex, gives
                    // this thread ownership of it.
                    index = WaitHandle.WaitAny(handles.ToArray(), tracker.RemainingMilliseconds);
                    if (index == WaitHandle.WaitTimeout) {
                        throw new TimeoutException("Global timeout reached.");
                    }
                } catch (AbandonedMutexException exception) {
                    Trace.TraceWarning("AbandonedMutexException in WaitHandles.WaitAny");
                    // The abandoned mutex at MutexIndex is now owned by this thread, so it is
                    // handled like a normal acquisition.
                    index = exception.MutexIndex;
                }

                tracker.Pause();
                Trace.TraceInformation("Waiting is finished for executor - {0}.", executors[index].GetType().Name);
                // Removing the same index from both lists keeps them aligned for the next WaitAny.
                handles.RemoveAt(index);
                executors.RemoveAt(index);
            }
        }
    }
}
