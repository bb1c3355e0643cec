/*
 * Runs synchronization jobs described by SynchronizeTaskParameters on top of
 * ConcurrentTaskManager, overriding its hooks to add logging, a try-lock and the job call. The
 * scheduling overrides log the due time and pass their arguments to the base unchanged.
 * TryLockCore and UnlockCore share one CasLock and ignore their context argument, so the lock
 * belongs to the manager instance and not to any one job. RunTaskCore creates a fresh health
 * provider and passes it, with the job's flags, to the job delegate.
 */
namespace Ellavan.Spa.Common.Core.Tasks
{
    using System;
    using System.Globalization;
    using global::Common.Logging;

    using Ellavan.Spa.Common.Collections;

    public sealed class SynchronizeTaskManager : ConcurrentTaskManager<SynchronizeTaskParameters>, ISynchronizeTaskManager
    {
        #region Private Fields
        /// <summary>
        /// Created once in the constructor and used by both TryLockCore and UnlockCore.
        /// </summary>
        private readonly CasLock syncRoot;

        private readonly ILog logger;
        #endregion

        #region Constructor
        public SynchronizeTaskManager(ICreationPolicy<ITimerTaskScheduler> timerFactory, IThreadingModel threadingModel, ILog logger)
            : base(timerFactory, threadingModel)
        {
            // Only the logger is checked here; timerFactory and threadingModel go to the base
            // constructor as given.
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            this.syncRoot = new CasLock();
            this.logger = logger;
        }
        #endregion

        #region Public Methods
        public bool TryRunTask(SynchronizeTaskParameters parameters, bool handleException, CancellationToken cancellationToken)
        {
            // Delegates straight to the base TryRunTaskCore, which produces the returned flag.
            return this.TryRunTaskCore(parameters, handleException, cancellationToken);
        }
        #endregion

        #region Overrided Methods
        protected override ReferenceCountWrapper<Task> ScheduleTaskCore(TimeSpan dueTime, SynchronizeTaskParameters context, CancellationToken token)
        {
            this.logger.InfoFormat(CultureInfo.InvariantCulture, "SynchronizeTaskManager, ScheduleTaskCore: dueTime={0}.", dueTime);
            return base.ScheduleTaskCore(dueTime, context, token);
        }

        protected override void SchedulePeriodicTaskCore(TimeSpan dueTime, SynchronizeTaskParameters context, Func<TimeSpan> period, CancellationToken token)
        {
            this.logger.InfoFormat(CultureInfo.InvariantCulture, "SynchronizeTaskManager, SchedulePeriodicTaskCore: dueTime={0}.", dueTime);
            base.SchedulePeriodicTaskCore(dueTime, context, period, token);
        }

        protected override void RunTaskCore(SynchronizeTaskParameters context, Reference<bool> handleException, CancellationToken token)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            this.logger.Debug("Job started executed.");

            // A new health provider is created from the factory on every run. A null Task or
            // factory throws here. An exception from the delegate propagates, so the completion
            // message below is written only when the delegate returns normally.
            context.Task(context.HealthProviderFactory.Create(), context.IsForce, context.IsSummaryReport, handleException, token);
            
            this.logger.Debug("Job execution completed.");
        }

        protected override bool TryLockCore(SynchronizeTaskParameters context)
        {
            bool result = this.syncRoot.TryLock();
            // A failed attempt is logged at Info level and returned as false, with no retry here.
            if (!result)
            {
                this.logger.Info("SynchronizeTaskManager, TryLockCore: lock was failed.");
            }

            return result;
        }

        protected override void UnlockCore(SynchronizeTaskParameters context)
        {
            this.syncRoot.Unlock();
        }

        protected override ILog GetLogger()
        {
            return this.logger;
        }
        #endregion
    }
}
