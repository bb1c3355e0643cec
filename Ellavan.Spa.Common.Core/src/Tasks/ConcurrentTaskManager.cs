/*
 * Runs caller-supplied work items as scheduled tasks on a timer that every task shares, with the
 * concrete subclass deciding how each context is locked, run and logged. Scheduling sets the
 * timer's start time and queues an unstarted task under one lock. Each task goes through RunTask
 * and TryRunTaskCore, which takes the subclass lock on the context, runs the work, raises
 * TaskError or TaskCanceled and rethrows on failure. Afterwards, finished tasks are pruned and
 * periodic tasks requeue themselves until their token is cancelled. Two event-argument classes
 * carry a context and health provider plus an optional result.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Logging;


namespace Ellavan.Spa.Common.Core.Tasks
{   
    public abstract class ConcurrentTaskManager<TTaskContext> : IDisposable
    {
        /// <summary>
        /// Built in the constructor around the same timer instance, so StartTime written to _timer
        /// governs when tasks queued here begin.
        /// </summary>
        private readonly IScheduledTaskManager _taskManager;
        private readonly ITimerTaskScheduler _timer;
        /// <summary>
        /// Serialises the pair of steps "set StartTime, then schedule" across all callers,
        /// including periodic reschedules from task threads.
        /// </summary>
        private readonly object _scheduleSync = new object();

        protected ConcurrentTaskManager(ICreationPolicy<ITimerTaskScheduler> timerFactory, IThreadingModel threadingModel)
        {
            if (timerFactory == null)
                throw new ArgumentNullException("timerFactory");

            _timer = timerFactory.Create();
            _taskManager = new ScheduledTaskManager(_timer, threadingModel);            
        }
        
        /// <summary>
        /// Raised only when the handleException flag still reads true at the moment the work
        /// throws.
        /// </summary>
        public event EventHandler<TaskErrorEventArgs<TTaskContext>> TaskError;
        public event EventHandler<TaskCanceledEventArgs<TTaskContext>> TaskCanceled;

        // dueTime - time of first task starting
        public ReferenceCountWrapper<Task> ScheduleTask(TimeSpan dueTime, TTaskContext context, CancellationToken token)
        {   
            return ScheduleTaskCore(dueTime, context, token);
        }

        public void SchedulePeriodicTask(TimeSpan dueTime, TTaskContext context, Func<TimeSpan> nextPeriodGetter, CancellationToken token)
        {
            SchedulePeriodicTaskCore(dueTime, context, nextPeriodGetter, token);
        }

        public bool WaitAllTasks(TimeSpan timeout, CancellationToken token)
        {
            return _taskManager.WaitAllTasks(timeout, token);
        }

        public bool WaitAllRunningTasks(TimeSpan timeout, CancellationToken token)
        {
            return _taskManager.WaitAllRunningTasks(timeout, token);
        }

        public bool WaitAllTasks(TimeSpan timeout)
        {
            return _taskManager.WaitAllTasks(timeout);
        }

        public IEnumerable<ReferenceCountWrapper<Task>> GetCurrentTasks()
        {
            return _taskManager.GetTasks();
        }

        public void RemoveScheduledTask()
        {
            _taskManager.RemoveScheduledTasks();
        }

        public void RemoveCompletedTasks()
        {
            _taskManager.RemoveCompletedTasks();
        }
        public bool IsEmpty => _taskManager.IsEmpty;        

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }        

        /// <summary>
        /// Only the managed path disposes the task manager. A finalizer-style call with false does
        /// nothing, so overrides should call this base method.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                _taskManager.Dispose();
        }

        #endregion

        #region Protected methods

        protected virtual ReferenceCountWrapper<Task> ScheduleTaskCore(TimeSpan dueTime, TTaskContext context, CancellationToken token)
        {
            // The start time is set on the shared timer before scheduling; both steps run under
            // one lock so concurrent calls cannot interleave between them.
            lock (_scheduleSync)
            {
                _timer.StartTime = dueTime;
                // The task is created unstarted and is bound to the token. The returned wrapper is
                // the caller's to hold.
                return _taskManager.ScheduleTask(new Task(() => RunTask(context, null, token), token));
            }
        }

        protected virtual void SchedulePeriodicTaskCore(TimeSpan dueTime, TTaskContext context, Func<TimeSpan> nextPeriodGetter, CancellationToken token)
        {
            lock (_scheduleSync)
            {
                _timer.StartTime = dueTime;            
                // The periodic wrapper is released at once because no caller keeps a reference to
                // a self-rescheduling task.
                _taskManager.ScheduleTask(new Task(() => RunTask(context, nextPeriodGetter, token), token)).Release();
            }
        }

        protected abstract void RunTaskCore(TTaskContext context, Reference<bool> handleException, CancellationToken token);
               
        /// <summary>
        /// Returns false without running anything when TryLockCore refuses the context. The flag is
        /// boxed in a Reference so RunTaskCore can change it. The catch blocks read its current
        /// value, which lets a subclass suppress the events for failures it reports itself.
        /// </summary>
        protected bool TryRunTaskCore(TTaskContext context, bool handleExceptionSource, CancellationToken cancellationToken)
        {
            var handleException = new Reference<bool>(handleExceptionSource);

            try
            {
                if (TryLockCore(context))
                {
                    try
                    {
                        RunTaskCore(context, handleException, cancellationToken);
                        return true;
                    }
                    finally
                    {
                        // Runs only after a successful TryLockCore and sits in finally, so the
                        // context is unlocked even when RunTaskCore throws.
                        UnlockCore(context);
                    }
                }
                return false;
            }
            catch (OperationCanceledException)
            {
                if (handleException.Value)
                    OnTaskCanceled(context);
                throw;
            }            
            catch (Exception ex)
            {
                if (handleException.Value)
                    OnTaskError(new TaskErrorEventArgs<TTaskContext>(ex, context));
                throw;
            }
        }
        
        protected abstract bool TryLockCore(TTaskContext context);
        
        protected abstract void UnlockCore(TTaskContext context);
        

        #endregion

        #region Private methods        

        private void RunTask(TTaskContext context, Func<TimeSpan> nextPeriodGetter, CancellationToken token)
        {   
            try
            { 
                // The true/false result is ignored, so a run skipped because the context was
                // locked still leads to the next periodic run.
                TryRunTaskCore(context, true, token);
            }
            finally   
            {
                // Cleanup sits in finally so it happens whatever the outcome, and it happens
                // before any reschedule.
                RemoveCompletedTasks();

                // A cancelled token ends the periodic chain here. Nothing more is queued.
                if (token.IsCancellationRequested)
                {
                    GetLogger().Info("Data collecting task was canceled.");
                }
                else if (nextPeriodGetter != null)
                {
                    // The getter is asked anew on every run, so the period can change. For
                    // example, if it returns 5 minutes, that value becomes the due time of the
                    // next run. The call goes through the public method, so overrides of
                    // SchedulePeriodicTaskCore apply.
                    SchedulePeriodicTask(nextPeriodGetter(), context, nextPeriodGetter, token);
                }                
            }
        }

        protected abstract ILog GetLogger();

        private void OnTaskError(TaskErrorEventArgs<TTaskContext> args)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var handler = TaskError;
            if (handler == null)
                return;

            handler(this, args);
        }

        private void OnTaskCanceled(TTaskContext context)
        {
            var handler = TaskCanceled;
            if (handler == null)
                return;

            handler(this, new TaskCanceledEventArgs<TTaskContext>(context));
        }

        #endregion
    }

    /// <summary>
    /// Pairs a context with the health provider it concerns, both fixed at construction.
    /// </summary>
    public class DefaultDataCollectionTaskEventArgs<TContext> : EventArgs
    {
        private readonly TContext _context;
        private readonly HealthProviderProxy _healthProvider;

        public DefaultDataCollectionTaskEventArgs(HealthProviderProxy healthProvider, TContext context)
        {
            _healthProvider = healthProvider;
            _context = context;
        }

        public TContext Context
        {
            get { return _context; }
        }

        public HealthProviderProxy HealthProvider
        { 
            get { return _healthProvider; }
        }
    }

    /// <summary>
    /// Adds the collection result and whether the run was forced to the base context and provider.
    /// </summary>
    public class DefaultDataCollectionTaskFinishEventArgs<TContext> : DefaultDataCollectionTaskEventArgs<TContext>
    {
        private readonly DefaultDataCollectionTaskResult _result;
        private readonly bool _isForced;

        public DefaultDataCollectionTaskFinishEventArgs(HealthProviderProxy healthProvider, TContext context, DefaultDataCollectionTaskResult result, bool isForced) 
            : base(healthProvider, context)
        {
            _result = result;
            _isForced = isForced;
        }
        public DefaultDataCollectionTaskResult Result 
        {
            get { return _result; }
        }

        public bool IsForced
        {
            get { return _isForced; }
        }
    }
}
