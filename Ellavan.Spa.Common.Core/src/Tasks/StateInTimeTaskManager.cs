/*
 * Runs data collection tasks described by DefaultDataCollectionTaskParameters, bracketed by
 * events. Each run creates two health providers, raises TaskStarting, and waits for or starts a
 * synchronization task through the ISynchronizeTaskManager. It then calls the parameters' Task
 * delegate and raises TaskFinished with its result, even if the delegate throws. Admission to a
 * run goes through the ICasLockPolicy, which IsRunning also reads, and the scheduling overrides
 * log the due time before queuing. SynchronizeTaskTimeoutReached fires when waiting for
 * synchronization tasks exceeds the parameters' timeout.
 */
using System;
using System.Threading;

using Common.Logging;

namespace Ellavan.Spa.Common.Core.Tasks
{
    public class StateInTimeTaskManager<TContext> : ConcurrentTaskManager<DefaultDataCollectionTaskParameters<TContext>>
    {
        private EventHandler<DefaultDataCollectionTaskEventArgs<TContext>> _taskStarting;
        private EventHandler<DefaultDataCollectionTaskFinishEventArgs<TContext>> _taskFinished;
        private EventHandler<SynchronizeTaskTimeoutReachedEventArgs> _synchronizeTaskTimeoutReached;

        /// <summary>
        /// Consulted on every run: its running tasks are awaited and the run's synchronization task
        /// is submitted to it.
        /// </summary>
        private readonly ISynchronizeTaskManager _syncTaskManager;
        /// <summary>
        /// Backs TryLockCore, UnlockCore and IsRunning.
        /// </summary>
        private readonly ICasLockPolicy _casLockPolicy;
        private readonly ILog _logger;

        public StateInTimeTaskManager(ICreationPolicy<ITimerTaskScheduler> timerFactory, IThreadingModel threadingModel, ISynchronizeTaskManager syncTaskManager, ILog logger, ICasLockPolicy lockPolicy) : base(timerFactory, threadingModel)
        {
            // Only the lock policy is checked here; the other dependencies are stored as given.
            if (lockPolicy == null)
            {
                throw new ArgumentNullException("lockPolicy");
            }
            _syncTaskManager = syncTaskManager;
            _logger = logger;
            _casLockPolicy = lockPolicy;
        }

        public event EventHandler<DefaultDataCollectionTaskEventArgs<TContext>> TaskStarting
        {
            add
            {
                // Each event uses the same lock-free compare-exchange loop: combine or remove
                // against the last seen delegate, and retry if another thread replaced the field
                // in the meantime.
                var handler = _taskStarting;
                EventHandler<DefaultDataCollectionTaskEventArgs<TContext>> assumed;
                do
                {
                    assumed = handler;
                    var combined = (EventHandler<DefaultDataCollectionTaskEventArgs<TContext>>)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _taskStarting, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                var handler = _taskStarting;
                EventHandler<DefaultDataCollectionTaskEventArgs<TContext>> assumed;
                do
                {
                    assumed = handler;
                    var removed = (EventHandler<DefaultDataCollectionTaskEventArgs<TContext>>)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _taskStarting, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        public event EventHandler<DefaultDataCollectionTaskFinishEventArgs<TContext>> TaskFinished
        {
            add
            {
                var handler = _taskFinished;
                EventHandler<DefaultDataCollectionTaskFinishEventArgs<TContext>> assumed;
                do
                {
                    assumed = handler;
                    var combined = (EventHandler<DefaultDataCollectionTaskFinishEventArgs<TContext>>)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _taskFinished, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                var handler = _taskFinished;
                EventHandler<DefaultDataCollectionTaskFinishEventArgs<TContext>> assumed;
                do
                {
                    assumed = handler;
                    var removed = (EventHandler<DefaultDataCollectionTaskFinishEventArgs<TContext>>)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _taskFinished, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        public event EventHandler<SynchronizeTaskTimeoutReachedEventArgs> SynchronizeTaskTimeoutReached
        {
            add
            {
                var handler = _synchronizeTaskTimeoutReached;
                EventHandler<SynchronizeTaskTimeoutReachedEventArgs> assumed;
                do
                {
                    assumed = handler;
                    var combined = (EventHandler<SynchronizeTaskTimeoutReachedEventArgs>)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _synchronizeTaskTimeoutReached, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                var handler = _synchronizeTaskTimeoutReached;
                EventHandler<SynchronizeTaskTimeoutReachedEventArgs> assumed;
                do
                {
                    assumed = handler;
                    var removed = (EventHandler<SynchronizeTaskTimeoutReachedEventArgs>)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _synchronizeTaskTimeoutReached, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        protected override ReferenceCountWrapper<Task> ScheduleTaskCore(TimeSpan dueTime, DefaultDataCollectionTaskParameters<TContext> context, CancellationToken token)
        {
            // InvariantCulture keeps the logged due time format independent of the thread culture.
            _logger.InfoFormat(System.Globalization.CultureInfo.InvariantCulture, "TASK IN QUEUE for {0}", dueTime);
            return base.ScheduleTaskCore(dueTime, context, token);
        }

        protected override void SchedulePeriodicTaskCore(TimeSpan dueTime, DefaultDataCollectionTaskParameters<TContext> context, Func<TimeSpan> period, CancellationToken token)
        {
            _logger.InfoFormat(System.Globalization.CultureInfo.InvariantCulture, "PERIODIC TASK IN QUEUE for {0}", dueTime);
            // After logging, scheduling is handed to SchedulePeriodicTask with the same arguments.
            SchedulePeriodicTask(dueTime, context, period, token);
        }

        protected override bool TryLockCore(DefaultDataCollectionTaskParameters<TContext> context)
        {
            var locked = _casLockPolicy.TryLock();
            // A failed lock attempt is logged, and false is returned to the caller.
            if (!locked)
            {
                _logger.Info("TASK NOT LOCKED");
            }
            return locked;
        }

        protected override void UnlockCore(DefaultDataCollectionTaskParameters<TContext> context)
        {
            _casLockPolicy.Unlock();
        }

        protected override ILog GetLogger()
        {
            return _logger;
        }

        /// <summary>
        /// Reports the lock policy's state rather than tracking runs itself.
        /// </summary>
        public bool IsRunning()
        {
            return _casLockPolicy.IsLocked();
        }

        protected override void RunTaskCore(DefaultDataCollectionTaskParameters<TContext> context, Reference<bool> handleException, CancellationToken token)
        {
            _logger.Info("TASK RUN");
            // Stays null if anything before its assignment throws, so TaskFinished handlers then
            // receive a null result.
            DefaultDataCollectionTaskResult result = null;
            // Two providers are created per run: the first is passed to the events and the main
            // task, the second to the synchronization step and its timeout event.
            var taskHealthProvider = context.TaskHealthProviderFactory.Create();
            var healthProvider = context.SyncTaskHealthProviderFactory.Create();
            try
            {
                OnTaskStarting(new DefaultDataCollectionTaskEventArgs<TContext>(taskHealthProvider, context.Context));
                // Synchronization runs through ExecuteNoThrowAction, with errors routed to the
                // logging lambda and the operation-canceled type passed along as a further
                // argument.
                ActionHelper.ExecuteNoThrowAction(() => ExecuteSynchronizeTask(context.SyncTask, context.IsForce, healthProvider, context.SynchronizationTaskWaitTimeout(), token),
                                                  exception => _logger.Error("Unexpected exception occurred during waiting third-party tasks", exception),
                                                  ExceptionHelper.OperationCanceledExceptionType);

                // The main task gets the health provider, the caller's context, the exception flag
                // reference, the token, and both the force and summary-report flags.
                result = context.Task(taskHealthProvider, context.Context, handleException, token, context.IsForce, context.IsSummaryReport);
                _logger.Debug("TASK COMPLETE");
            }
            finally
            {
                // In the finally block so TaskFinished is raised after every run that got past
                // provider creation; an exception still propagates afterwards.
                OnTaskFinished(new DefaultDataCollectionTaskFinishEventArgs<TContext>(taskHealthProvider, context.Context, result, context.IsForce));
            }
        }

        /// <summary>
        /// Waits for running synchronization tasks, then tries to start this run's one; if it
        /// cannot be started, it waits again. Each wait gets the full timeout, so with 30 seconds
        /// the two waits together can take up to about 60 seconds.
        /// </summary>
        private void ExecuteSynchronizeTask(SynchronizationTaskAction task, bool isForce, HealthProviderProxy taskHealthProvider, TimeSpan timeout, CancellationToken token)
        {
            _logger.Info("TASK SYNC STARTED");
            // If earlier synchronization tasks are still running when the timeout elapses, the
            // event fires and this run's synchronization task is not submitted.
            if (!WaitSynchronizeTasks(timeout, token))
            {
                OnSynchronizeTaskTimeoutReached(taskHealthProvider);
                return;
            }
            // The factory returns the same proxy on each call, so the synchronization task reports
            // to this run's provider.
            var healthProviderFactory = new CreationPolicyAdapter<HealthProviderProxy>(() => taskHealthProvider);
            if (!_syncTaskManager.TryRunTask(new SynchronizeTaskParameters(task, healthProviderFactory, isForce, false), false, token))
            {
                // When the task was not started, the method waits once more for running
                // synchronization tasks and raises the timeout event only if that wait also
                // elapses.
                _logger.Info("TASK NOT RUN");
                if (!WaitSynchronizeTasks(timeout, token))
                {
                    OnSynchronizeTaskTimeoutReached(taskHealthProvider);
                }
            }
        }

        private bool WaitSynchronizeTasks(TimeSpan timeout, CancellationToken token)
        {
            // False means the timeout elapsed before the running synchronization tasks finished;
            // that is logged here and left to the caller.
            var completed = _syncTaskManager.WaitAllRunningTasks(timeout, token);
            if (!completed)
            {
                _logger.Info("TASK SYNC TIME ELAPSED");
            }
            return completed;
        }

        private void OnSynchronizeTaskTimeoutReached(HealthProviderProxy taskHealthProvider)
        {
            // A local copy avoids a race with a concurrent unsubscribe; with no subscribers
            // nothing happens.
            var handler = _synchronizeTaskTimeoutReached;
            if (handler == null)
            {
                return;
            }
            handler(this, new SynchronizeTaskTimeoutReachedEventArgs(taskHealthProvider));
        }

        private void OnTaskStarting(DefaultDataCollectionTaskEventArgs<TContext> e)
        {
            var handler = _taskStarting;
            if (handler == null)
            {
                return;
            }
            handler(this, e);
        }

        private void OnTaskFinished(DefaultDataCollectionTaskFinishEventArgs<TContext> e)
        {
            var handler = _taskFinished;
            if (handler == null)
            {
                return;
            }
            handler(this, e);
        }
    }
}
