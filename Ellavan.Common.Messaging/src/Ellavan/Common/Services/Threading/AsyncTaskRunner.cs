/*
 * Runs one action at a time on an IThreadPool and lets callers block until it finishes, rethrowing
 * any failure. Start queues the stored or given action through the private Action method, which
 * records any exception and then signals the completion event. Wait, once it sees completion,
 * clears the started flag so the runner can be started again. A second Start before that Wait
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ellavan.Common.Services.Threading.ThreadPool;

namespace Ellavan.Common.Services.Threading
{
    public class AsyncTaskRunner
    {
        private IThreadPool _pool;
        private Exception _exception;
        private readonly object _syncLock = new object();
        private volatile bool _isStarted;
        private readonly ManualResetEvent _completeEvent = new ManualResetEvent(false);
        /// <summary>
        /// Holds the pending work. The parameterless Start reuses whatever the constructor or an
        /// earlier Start stored here.
        /// </summary>
        private WorkItem _wrapper;

        public AsyncTaskRunner()
        {
            // Without a supplied pool, a private CoreThreadPool is used.
            _pool = new CoreThreadPool();
        }

        public AsyncTaskRunner(IThreadPool threadPool)
        {
            _pool = threadPool;
        }

        public AsyncTaskRunner(IThreadPool threadPool, Action action)
        {
            _pool = threadPool;
            _wrapper = new WorkItem(
                delegate
                    {
                        action();
                    }, null);
        }

        public void Start()
        {
            // The null check comes before the started flag is claimed, so a failed call leaves the
            // runner startable.
            ThrowHelper.ThrowIfNull(_wrapper, Resources.Common.Services.Threading.AsyncTaskRunner.ActionCannotBeNul);
            EnsureRunnerNotStarted();
            // Clears the previous error and the signalled event, so an earlier run cannot satisfy
            // the new Wait.
            Reset();
            _pool.QueueUserWorkItem(Action);
        }

        public void Start(Action action)
        {
            EnsureRunnerNotStarted();
            Reset();
            _wrapper = new WorkItem(
                delegate
                    {
                        action();
                    }, null);
            _pool.QueueUserWorkItem(Action);
        }

        public void Start<T>(Action<T> action, T arg)
        {
            EnsureRunnerNotStarted();
            Reset();
            _wrapper = new WorkItem(
                delegate
                    {
                        action(arg);
                    }, arg);
            _pool.QueueUserWorkItem(Action);
        }

        public void Wait()
        {
            Wait(Timeout.Infinite);
        }

        public bool Wait(int millisecondsTimeout)
        {
            // Returns false without waiting when the runner was never started or an earlier Wait
            // already collected its result.
            if (IsRunnerStarted() && _completeEvent.WaitOne(millisecondsTimeout))
            {
                // The error is copied before the flag is cleared; once the flag is cleared, a new
                // Start could reset _exception.
                var exception = _exception;
                SetStartedState(false);
                // A failure surfaces as a new Exception whose InnerException is the original,
                // raised after the runner is marked not started.
                ThrowException(exception);
                return true;
            }
            return false;
        }

        private void Reset()
        {
            _exception = null;
            _completeEvent.Reset();
        }

        private bool IsRunnerStarted()
        {
            lock (_syncLock)
            {
                return _isStarted;
            }
        }

        private void SetStartedState(bool state)
        {
            lock (_syncLock)
            {
                _isStarted = state;
            }
        }

        private static void ThrowException(Exception exception)
        {
            if (exception != null)
            {
                throw new Exception(exception.Message, exception);
            }
        }

        private void EnsureRunnerNotStarted()
        {
            lock (_syncLock)
            {
                if (_isStarted)
                    throw new Exception(Resources.Common.Services.Threading.AsyncTaskRunner.RunnerAlreadyRunning);
                _isStarted = true;
            }
        }

        /// <summary>
        /// Runs on a pool thread. The finally sets the event even when the action throws, so a
        /// failed run still releases Wait.
        /// </summary>
        private void Action()
        {
            try
            {
                _wrapper.Execute();
            }
            catch( Exception ex )
            {
                // Kept for Wait to rethrow on the caller's thread.
                _exception = ex;
            }
            finally
            {
                _completeEvent.Set();
            }
        }

        /// <summary>
        /// Waits for each runner in turn with no timeout, and a failure does not stop the remaining
        /// waits. All collected exceptions are thrown together as one AggregateException. Runners
        /// that were never started return at once.
        /// </summary>
        public static void WaitAll(IEnumerable<AsyncTaskRunner> runners)
        {
            ThrowHelper.ThrowIfNull(runners,Resources.Common.Services.Threading.AsyncTaskRunner.ArgumentCannotNulString);

            var exceptions = new List<Exception>();
            foreach (var runner in runners)
            {
                try
                {
                    runner.Wait();
                }
                catch(Exception ex)
                {
                    exceptions.Add(ex);
                }
            }
            if(ListUtil.HasElements(exceptions))
                throw new System.AggregateException(exceptions);
        }
    }
}
