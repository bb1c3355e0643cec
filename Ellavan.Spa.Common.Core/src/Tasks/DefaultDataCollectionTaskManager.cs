/*
 * Runs data-collection tasks on the concurrent task manager base, one at a time under a
 * compare-and-swap lock, with a synchronization step before each one. For each run it creates
 * fresh health providers and raises TaskStarting. It then waits for or starts a sync task through
 * the sync task manager, invokes the collection delegate and raises TaskFinished. The sync step
 * waits up to the configured timeout and raises SynchronizeTaskTimeoutReached when a wait does not
 * finish in time.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Common.Core.Tasks
{
	public class DefaultDataCollectionTaskManager<TContext> : ConcurrentTaskManager<DefaultDataCollectionTaskParameters<TContext>>
	{
		private readonly ISynchronizeTaskManager	syncTaskManager;
		private readonly ICasLockPolicy				lockPolicy;
		private readonly ILog						logger;

		public DefaultDataCollectionTaskManager(ICreationPolicy<ITimerTaskScheduler> timerFactory, IThreadingModel threadingModel,
			ISynchronizeTaskManager syncTaskManager, ILog logger, ICasLockPolicy lockPolicy) : base(timerFactory, threadingModel)
		{
			if (lockPolicy == null)
			{
				throw new ArgumentNullException("lockPolicy");
			}

			this.syncTaskManager = syncTaskManager;
			this.logger = logger;
			this.lockPolicy = lockPolicy;
		}

		public event EventHandler<DefaultDataCollectionTaskEventArgs<TContext>>		TaskStarting;
		public event EventHandler<DefaultDataCollectionTaskFinishEventArgs<TContext>>	TaskFinished;
		public event EventHandler<SynchronizeTaskTimeoutReachedEventArgs>				SynchronizeTaskTimeoutReached;

		protected override ReferenceCountWrapper<Task> ScheduleTaskCore(
			TimeSpan dueTime, DefaultDataCollectionTaskParameters<TContext> context, CancellationToken token)
		{			
			logger.InfoFormat(CultureInfo.InvariantCulture, "Scheduling task with delay: {0}", dueTime);
			return base.ScheduleTaskCore(dueTime, context, token);			
		}

		protected override void SchedulePeriodicTaskCore(TimeSpan dueTime, DefaultDataCollectionTaskParameters<TContext> context,
			Func<TimeSpan> period, CancellationToken token)
		{
			logger.InfoFormat(CultureInfo.InvariantCulture, "Scheduling task periodically with delay: {0}", dueTime);
			SchedulePeriodicTask(dueTime, context, period, token);
		}

		/// <summary>
		/// A false result means an earlier run still holds the lock, and that refusal is logged.
		/// </summary>
		protected override bool TryLockCore(DefaultDataCollectionTaskParameters<TContext> context)
		{
			bool result = lockPolicy.TryLock();
			if (!result)
			{
				logger.Info("Cannot create the task since the previous task is still running");
			}

			return result;
		}

		protected override void UnlockCore(DefaultDataCollectionTaskParameters<TContext> context)
		{
			lockPolicy.Unlock();
		}

		protected override ILog GetLogger()
		{
			return logger;
		}

		/// <summary>
		/// Reports only the lock state, so it is true between a successful TryLockCore and the
		/// matching UnlockCore.
		/// </summary>
		public bool IsRunning()
		{
			return lockPolicy.IsLocked();
		}

		protected override void RunTaskCore(DefaultDataCollectionTaskParameters<TContext> context, Reference<bool> handleException, CancellationToken token)
		{
			logger.Info("Start collecting information");
			DefaultDataCollectionTaskResult result = null;
			var taskHealthProvider = context.TaskHealthProviderFactory.Create();
			var syncTaskHealthProvider = context.SyncTaskHealthProviderFactory.Create();
			try
			{
				OnTaskStarting(new DefaultDataCollectionTaskEventArgs<TContext>(taskHealthProvider, context.Context));
				// A sync failure handled here is logged and the collection delegate below still
				// runs, so collection can work from data that was not refreshed.
				ActionHelper.ExecuteNoThrowAction(() =>
						RunSyncTask(context.SyncTask, syncTaskHealthProvider, context.IsForce, context.IsSummaryReport,
							context.SynchronizationTaskWaitTimeout(), token),
					ex => logger.Error("Cannot run the synchronization task. Work with possibly outdated databases", ex),
					ExceptionHelper.OperationCanceledExceptionType);
				// If this delegate throws, result stays null and the finally block still raises
				// TaskFinished, passing that null result.
				result = context.Task(taskHealthProvider, context.Context, handleException, token,
					context.IsForce, context.IsSummaryReport);
				logger.Debug("The information has been successfully collected");
			}
			finally
			{				
				OnTaskFinished(new DefaultDataCollectionTaskFinishEventArgs<TContext>(taskHealthProvider, context.Context, result , context.IsForce));
			}
		}

		private void RunSyncTask(SynchronizationTaskAction syncTask, HealthProviderProxy syncTaskHealthProvider,
			bool isForce, bool isSummaryReport, TimeSpan timeout, CancellationToken token)
		{
			logger.Info("Starting sync task");
			if (!WaitAllRunningTasks(timeout, token))
			{
				OnSynchronizeTaskTimeoutReached(syncTaskHealthProvider);
				return;
			}

			// The adapter returns the same provider on every call, so health reported by the sync
			// task goes into the provider this run created.
			var syncTaskHealthProviderFactory = new CreationPolicyAdapter<HealthProviderProxy>(() => syncTaskHealthProvider);
			// When TryRunTask returns false, another sync task is already running, so this run
			// waits for that task instead. Each wait gets the full timeout, so with a 30-second
			// timeout the step can block for up to about 60 seconds.
			if (!syncTaskManager.TryRunTask(new SynchronizeTaskParameters(syncTask, syncTaskHealthProviderFactory, isForce, isSummaryReport), false, token))
			{
				logger.Info("The sync task was not scheduled because of existing sync task is still running");
				if (!WaitAllRunningTasks(timeout, token))
				{
					OnSynchronizeTaskTimeoutReached(syncTaskHealthProvider);
				}
			}
		}		

		private bool WaitAllRunningTasks(TimeSpan syncTaskWaitTimeout, CancellationToken token)
		{
			bool result = syncTaskManager.WaitAllRunningTasks(syncTaskWaitTimeout, token);
			if (!result)
			{
				logger.Info("Synchronization task was timeouted");
			}

			return result;
		}

		private void OnSynchronizeTaskTimeoutReached(HealthProviderProxy syncTaskHealthProvider)
		{
			// Copying the delegate to a local first means a handler removed between the null check
			// and the call cannot cause a null invocation.
			var handler = SynchronizeTaskTimeoutReached;
			if (handler != null)
			{
				handler(this, new SynchronizeTaskTimeoutReachedEventArgs(syncTaskHealthProvider));
			}
		}

		private void OnTaskStarting(DefaultDataCollectionTaskEventArgs<TContext> e)
		{
			var handler = TaskStarting;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		private void OnTaskFinished(DefaultDataCollectionTaskFinishEventArgs<TContext> e)
		{
			var handler = TaskFinished;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}
