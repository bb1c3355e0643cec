/*
 * Base for managers that run tasks once through an executor or repeatedly through a scheduler,
 * each keyed by a context value. The constructor builds three status registrators that share one
 * logger-backed registrator: current (common status plus log), aic (the aic common status, or the
 * common status when none is given, plus log) and idle (log only). Every execute or schedule call
 * wraps the chosen registrator in a decorator that prefixes reported names with the context. It
 * also wraps the optional result handler so the outcome is logged after that handler runs. Dispose
 * releases the executor and the scheduler.
 */
using System;
using System.Threading;

using Common.Logging;

using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.Task.Executor;
using Ellavan.Spa.Common.Sit.Task.Scheduler;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Common.Sit.Task.Manager {
    internal abstract class TaskManager<TExecuteContext, TScheduleContext> : BackgroundTaskManager, IDisposable
    {
        #region Private Fields

        private readonly IStatusRegistrator _currentStatusRegistrator;
        private readonly IStatusRegistrator _idleStatusRegistrator;
        private readonly IStatusRegistrator _aicStatusRegistrator;

        private readonly ITaskExecutor<TExecuteContext> _executor;

        private readonly ITaskScheduler<TScheduleContext> _scheduler;

        #endregion Private Fields

        #region Protected Fields

        /// <summary>
        /// Also passed to the LoggerStatusRegistrator, so status lines and manager messages go to
        /// the same log.
        /// </summary>
        protected readonly ILog logger;

        #endregion Protected Fields

        #region Public Constructors

        public TaskManager(ITaskExecutor<TExecuteContext> executor, ITaskScheduler<TScheduleContext> scheduler, ICommonStatus commonStatus,
            ICommonStatus aicCommonStatus, ILog log, CancellationToken cancellationToken) : base(cancellationToken) {
            _executor = Throw.IfNullElseReturn(executor, nameof(executor));
            _scheduler = Throw.IfNullElseReturn(scheduler, nameof(scheduler));
            logger = Throw.IfNullElseReturn(log, nameof(log));

            var statusRegistrator = new CommonStatusAdapter(commonStatus);
            // The same logger registrator instance backs all three registrators, so every reported
            // status reaches the log whichever one is chosen.
            var uiLogger = new LoggerStatusRegistrator(log);
            _idleStatusRegistrator = uiLogger;
            _currentStatusRegistrator = new StatusRegistratorCompositor(statusRegistrator, uiLogger);
            // When aicCommonStatus is null, aic statuses go to the same common status as the
            // current registrator, but through a separate adapter instance.
            _aicStatusRegistrator = new StatusRegistratorCompositor(new CommonStatusAdapter(aicCommonStatus ?? commonStatus), uiLogger);
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Disposes only the executor and the scheduler; the registrators and logger are not
        /// disposed here.
        /// </summary>
        public virtual void Dispose() {
            _executor.Dispose();
            _scheduler.Dispose();
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Пытаемся отменить выполнение таска.
        /// </summary>
        /// <param name="context">Контекст хоста.</param>
        protected void CancelTaskExecution( TExecuteContext context ) {

            // Success is logged at Debug and failure at Info, so failed cancellation requests show
            // up at the more visible level.
            if ( _executor.TryCancel( context ) ) {
                logger.DebugFormat( "cancellation requested for task for host '{0}'", context );
            } else {
                logger.InfoFormat( "failed to request cancellation for task for host '{0}'", context );
            }
        }

        /// <summary>
        /// Пытаемся отменить выполнение таска, если он выполняется.
        /// </summary>
        /// <param name="context">Контекст хоста.</param>
        protected void CancelTaskExecutionIfExecuting( TExecuteContext context ) {

            // Skips the cancellation request for idle contexts, so they do not produce the "failed
            // to request cancellation" message.
            if ( _executor.IsExecuting( context ) ) {
                CancelTaskExecution( context );
            }
        }

        /// <summary>
        /// Проверяем выполняется ли таск по хосту в данный момент.
        /// </summary>
        /// <param name="context">Контекст хоста.</param>
        protected bool IsExecution( TExecuteContext context ) => _executor.IsExecuting( context );

        /// <summary>
        /// Выполняем таск.
        /// </summary>
        /// <param name="context">Контекст хоста.</param>
        /// <param name="task">Выполняемый таск.</param>
        /// <param name="getArgs">Параметры для выполенния таска.</param>
        /// <param name="processResult">Обработка результата выполнения таска.</param>
        protected void ExecuteTask<TArgs, TReport>(TExecuteContext context, ITask<TArgs, TReport> task, Func<TArgs> getArgs, Action<TaskResult, TReport> processResult = null, bool addStatusRegistrator = true) 
            where TArgs : TaskArguments 
            where TReport : TaskReport {
            // The caller's handler runs first and logging second; if the handler throws, the
            // result is not logged. With no handler, the result is only logged.
            var actionProcessResult = processResult != null ? (taskResult, taskReport) => {
                processResult( taskResult, taskReport );
                LogTaskResult( context, taskResult, taskReport );
            } : (Action<TaskResult, TReport>)((x, y) => LogTaskResult( context, x, y ));

            // With addStatusRegistrator false, statuses are written only to the log, not to the
            // common status.
            var statusRegistrator = addStatusRegistrator ? GetStatusRegistrator( context ) : GetIdleStatusRegistrator( context );
            // getArgs is called inside the lambda, so arguments are built when the executor runs
            // the task, not when it is queued. The executor's returned status is only logged.
            var status = _executor.BeginExecute(cancellationToken => task.Execute(getArgs(), statusRegistrator, actionProcessResult, cancellationToken), context);
            logger.InfoFormat( "new task '{0}' queued with result '{1}'", context, status );
        }

        /// <summary>
        /// Проверяет, добавлен ли таск в планировщик.
        /// </summary>
        /// <param name="context">Контекст таска.</param>
        /// <returns>Добавлен ли таск в планировщик.</returns>
        protected bool IsTaskScheduled(TScheduleContext context) => 
            _scheduler.IsScheduled( context );

        protected void ScheduleTaskIfNotScheduled<TArgs, TReport>( TScheduleContext context, TimeSpan period, ITask<TArgs, TReport> task, Func<TArgs> getArgs, Action<TaskResult, TReport> processResult = null, bool force = false, bool addStatusRegistrator = true )
            where TArgs : TaskArguments
            where TReport : TaskReport {
            
            // Scheduling goes ahead only when the scheduler does not already hold this context, so
            // a repeated call keeps the existing period and task.
            if ( !IsTaskScheduled( context ) ) {
                ScheduleTask( context, period, task, getArgs, processResult, force, addStatusRegistrator );
            }
        }

        protected void CancelTaskIfScheduled( TScheduleContext context ) {
            if ( IsTaskScheduled( context ) ) {
                CancelScheduledTask( context );
            }
        }

        protected void ForceScheduledTask(TScheduleContext context) {

            // Asks the scheduler to run the scheduled task now; the outcome is only logged.
            if ( _scheduler.TryForce( context ) ) {
                logger.InfoFormat( "activation requested for task for host '{0}'", context );
            } else {
                logger.InfoFormat( "failed to request activation for task for host '{0}'", context );
            }
        }

        /// <summary>
        /// Пытается отменить запланированное выполнение таска через таймер.
        /// </summary>
        /// <param name="context">Контекст таска.</param>
        protected void CancelScheduledTask(TScheduleContext context) {

            if ( _scheduler.TryCancel( context ) ) {
                logger.InfoFormat( "cancellation requested for scheduled task for context '{0}'", context );
            } else {
                logger.InfoFormat( "failed to request cancellation for scheduled task for context '{0}'", context );
            }
        }

        protected void ScheduleTask<TArgs, TReport>( TScheduleContext context, TimeSpan period, ITask<TArgs, TReport> task, Func<TArgs> getArgs, Action<TaskResult, TReport> processResult = null, bool force = false, bool addStatusRegistrator = true, bool registerAsAic = false )
            where TArgs : TaskArguments
            where TReport : TaskReport {

            // Same wrapping as in ExecuteTask: the caller's handler runs first, then the result is
            // logged.
            var actionProcessResult = processResult != null ? (taskResult, taskReport) => {
                processResult( taskResult, taskReport );
                LogTaskResult( context, taskResult, taskReport );
            } : (Action<TaskResult, TReport>)((x, y) => LogTaskResult( context, x, y ));

            // registerAsAic matters only when addStatusRegistrator is true; otherwise the idle,
            // log-only registrator is used.
            var statusRegistrator = addStatusRegistrator
                ? ( registerAsAic ? GetAicStatusRegistrator( context ) : GetStatusRegistrator( context ) )
                : GetIdleStatusRegistrator( context );
            
            // The lambda calls getArgs on each run, so every scheduled run gets fresh arguments.
            // The registrator and result handler built above are reused by every run.
            _scheduler.Schedule( cancellationToken => task.Execute( getArgs(), statusRegistrator, actionProcessResult, cancellationToken ), context, period );
            logger.InfoFormat( "new task '{0}' scheduled with timeout '{1}'", context, period );

            // Forcing happens only after the task has been handed to the scheduler, so TryForce
            // has an entry to activate.
            if ( force ) {
                ForceScheduledTask( context );
            }
        }

        /// <summary>
        /// Изменяет периодичность выполнения таска.
        /// </summary>
        /// <param name="context">Контекст таска.</param>
        /// <param name="period">Новый период ожидания до запуска таска.</param>
        protected void SetScheduledTaskPeriod( TScheduleContext context, TimeSpan period ) {
            // Each of the three results is logged and returns; only PeriodSetted is logged at
            // Info.
            switch (_scheduler.TrySetNextSchedulePeriod(context, period))
            {
                case SetPeriodResult.NotScheduled:
                    logger.DebugFormat("task is not scheduled to set period '{0}' for context '{1}'", context, period);
                    return;

                case SetPeriodResult.ScheduledWithSamePeriod:
                    logger.DebugFormat("task is scheduled with same period '{0}' for context '{1}'", period, context);
                    return;

                case SetPeriodResult.PeriodSetted:
                    logger.InfoFormat("task is scheduled new period '{0}' for context '{1}'", context, period);
                    return;
            }
        }

        /// <summary>
        /// Names reported through the returned registrator are prefixed with the context's string
        /// form; for example, context "host1" and name "ping" become "host1\ping".
        /// </summary>
        protected IStatusRegistrator GetStatusRegistrator<TContext>(TContext context) =>
            new StatusRegistratorContextDecorator( _currentStatusRegistrator, x => $"{context}\\{x}" );

        protected IStatusRegistrator GetAicStatusRegistrator<TContext>(TContext context) =>
            new StatusRegistratorContextDecorator( _aicStatusRegistrator, x => $"{context}\\{x}" );

        protected IStatusRegistrator GetIdleStatusRegistrator<TContext>(TContext context) =>
            new StatusRegistratorContextDecorator( _idleStatusRegistrator, x => $"{context}\\{x}" );

        /// <summary>
        /// Failed results are logged at Debug and all others at Info. The report's description
        /// follows on a new line only when the report says one is available.
        /// </summary>
        protected void LogTaskResult<TContext>(TContext context, TaskResult taskResult, TaskReport taskReport)
        {
            if (taskResult == TaskResult.Failed)
            {
                logger.DebugFormat("task for '{0}' completed with result '{1}'", context, taskResult);
            }
            else
            {
                logger.InfoFormat("task for '{0}' completed with result '{1}'", context, taskResult);
            }

            if (taskReport.IsDescriptionAvailable)
            {
                logger.InfoFormat("task for '{0}' collected following data:{1}{2}", context, Environment.NewLine, taskReport.GetDescription());
            }
        }
        #endregion Protected Methods
    }
}
