/*
 * Provides a concurrent task manager whose run step does no work of its own: it raises
 * TaskExecuted with the context and cancellation token, so subscribers supply the behaviour.
 * Locking ignores the context and uses one CasLock per instance. The logger given to the
 * constructor is what the base class gets from GetLogger.
 */
using System;
using System.Threading;

using Common.Logging;

namespace Ellavan.Spa.Common.Core.Tasks
{
    public class SimpleTaskManagerRunEventArgs<T> : EventArgs
    {
        private readonly T _context;
        private readonly CancellationToken _cancellationToken;

        public SimpleTaskManagerRunEventArgs(T context, CancellationToken cancellationToken)
        {
            _context = context;
            _cancellationToken = cancellationToken;
        }

        public T Context { get { return _context; } }

        public CancellationToken CancellationToken { get { return _cancellationToken; } }
    }

    public sealed class SimpleTaskManager<T> : ConcurrentTaskManager<T>
    {
        /// <summary>
        /// Backing delegate for TaskExecuted; it is only replaced through the compare-exchange
        /// loops below.
        /// </summary>
        private EventHandler<SimpleTaskManagerRunEventArgs<T>> _taskExecuted;

        private readonly CasLock _lock;
        private readonly ILog _logger;

        public SimpleTaskManager(ICreationPolicy<ITimerTaskScheduler> timerFactory, IThreadingModel threadingModel, ILog logger) : base(timerFactory, threadingModel)
        {
            _lock = new CasLock();
            _logger = logger;
        }

        public event EventHandler<SimpleTaskManagerRunEventArgs<T>> TaskExecuted
        {
            add
            {
                // Lock-free subscribe: build the combined delegate from the last seen value and
                // store it only if the field still holds that value; if another thread changed it,
                // CompareExchange returns the new value and the loop retries with it.
                var handler = _taskExecuted;
                EventHandler<SimpleTaskManagerRunEventArgs<T>> assumed;
                do
                {
                    assumed = handler;
                    var combined = (EventHandler<SimpleTaskManagerRunEventArgs<T>>)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _taskExecuted, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                var handler = _taskExecuted;
                EventHandler<SimpleTaskManagerRunEventArgs<T>> assumed;
                do
                {
                    assumed = handler;
                    // Delegate.Remove yields null once the last handler is gone, which
                    // OnTaskExecuted treats as no subscribers.
                    var removed = (EventHandler<SimpleTaskManagerRunEventArgs<T>>)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _taskExecuted, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        protected override void RunTaskCore(T context, Reference<bool> handleException, CancellationToken token)
        {
            OnTaskExecuted(new SimpleTaskManagerRunEventArgs<T>(context, token));
        }

        protected override bool TryLockCore(T context)
        {
            // The context is ignored, so every context shares the same lock.
            return _lock.TryLock();
        }

        protected override void UnlockCore(T context)
        {
            _lock.Unlock();
        }

        protected override ILog GetLogger()
        {
            return _logger;
        }

        private void OnTaskExecuted(SimpleTaskManagerRunEventArgs<T> e)
        {
            // Reading the field once into a local means a concurrent unsubscribe cannot null it
            // between the check and the call.
            var handler = _taskExecuted;
            if (handler == null)
            {
                return;
            }
            handler(this, e);
        }
    }
}
