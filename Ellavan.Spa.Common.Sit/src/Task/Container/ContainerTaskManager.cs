/*
 * Runs the background work of one container by scheduling and starting typed tasks through a
 * scheduler and executor keyed by Context, plus a second executor keyed by HostItemKey for
 * zero-session uploads. Only Synchronize is scheduled at start. Each configuration must then be
 * passed to HandleConfiguration. It works out which custom tasks the current mode needs, stops the
 * rest in a fixed order, schedules or reperiods the others, and starts or stops the database.
 * _innerCustomTasks records which custom contexts are scheduled, and result handlers chain tasks
 * by forcing the next scheduled one to run early; subclasses supply task arguments and their own
 * ordinal tasks through abstract methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Logging;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Sit.RiskAssessmentService;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.Task.Container.ClearRemoteStorage;
using Ellavan.Spa.Common.Sit.Task.Container.Collect;
using Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems;
using Ellavan.Spa.Common.Sit.Task.Container.CollectItem;
using Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics;
using Ellavan.Spa.Common.Sit.Task.Container.CreateHistoricalSession;
using Ellavan.Spa.Common.Sit.Task.Container.RemoveFromZeroSession;
using Ellavan.Spa.Common.Sit.Task.Container.Synchronize;
using Ellavan.Spa.Common.Sit.Task.Container.UploadMetricsToAuditCore;
using Ellavan.Spa.Common.Sit.Task.Container.UploadToRemoteStorage;
using Ellavan.Spa.Common.Sit.Task.Container.UploadToZeroSession;
using Ellavan.Spa.Common.Sit.Task.Container.UploadZeroSessionToDatabase;
using Ellavan.Spa.Common.Sit.Task.Executor;
using Ellavan.Spa.Common.Sit.Task.Manager;
using Ellavan.Spa.Common.Sit.Task.Scheduler;
using Ellavan.Spa.Common.Sit.UI;
using Ellavan.Spa.Common.Wrappers;

namespace Ellavan.Spa.Common.Sit.Task.Container
{
	internal abstract class ContainerTaskManager : TaskManager<ContainerTaskManager.Context, ContainerTaskManager.Context>, IContainerBackgroundTaskManager
	{
		#region internal classes
		
		/// <summary>
		/// Keys every task this manager schedules, executes or reports status for. Each member
		/// carries an explicit number, so a member added at the end leaves the values of the others
		/// unchanged.
		/// </summary>
		internal enum Context
		{
			Synchronize = 0,

			Collect = 1,
			CollectItem = 2,
			CollectFailedItems = 3,
			CollectUsageStatistics = 4,

			UploadToZeroSession = 5,
			UploadToTeamsSession = 6,
			RemoveFromZeroSession = 7,
			RemoveFromTeamsSession = 8,
			RemoveFromAicSession = 9,

			UploadZeroSessionToDatabase = 10,
			CreateHistoricalSession = 11,
			UploadToRemoteStorage = 12,
			ClearRemoteStorage = 13,
			UploadMetricsToAuditCore = 14,

			CheckSnapshots = 15,
			ClearCaches = 16,
			ClearSessions = 17,

			CollectAic = 18,
			ClearAic = 19,

			UploadSnapshotsToAicSession = 20,
			UploadAicSessionToDatabase = 21,

			CreateTeamsReport = 22,

			CollectIxdevoData = 23,

			// Lost members, named by the Teams and Entra ID tasks and status report; their numbers
			// are taken after the last one.
			CollectTeams = 24,
			UploadZeroSnapshotToTeamsDb = 25,
			UploadZeroSnapshotToEntraIdDb = 26,

			// Named by the SharePoint Online container tasks (126); numbered after the last one.
			UploadToSitSession = 27,
			UploadToAicSession = 28,
			UploadToAicDb = 29,
			UpdateIxdevoDataContinuous = 30,
			// The status contexts of 126's ClearSessions, CollectFailedItems, CollectIxdevoData and
			// CreateTeamsReport tasks.
			ClearSession = 31,
			CollectFailed = 32,
			OnContainerCollectIxdevoData = 33,
			OnContainerCollectData = 34,
			RemovingOldAicSessions = 35,
			UploadToAic = 36,
			CollectTeamsReportContext = 37,
		}

		/// <summary>
		/// Bundles the dependencies that the argument builders hand to tasks. Several are passed as
		/// providers or synchronizers, so the task receives the object itself rather than a value
		/// read here.
		/// </summary>
		public interface IParameters
		{
			RaServiceProxyController RiskAssessmentServiceProxyController { get; }
			IRefreshableProvider<bool> IsRiskAssessmentEnabledProvider { get; }
			IProductInfo ProductInfo { get; }
			ICommonStatus CommonStatus { get; }
			ICommonStatus AicCommonStatus { get; }
			IDatabaseFacade DatabaseFacade { get; }
			CollectionDataStorage CollectionDataStorage { get; }
			IProvider<CommonConfiguration> CommonConfigurationProvider { get; }
			IProvider<ContainerConfiguration> ContainerConfigurationProvider { get; }
			IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> ContainersRefreshableProvider { get; }
			IProvider<IContainerSessions> RemoteSessionsProvider { get; }
			ZeroSessionSnapshotsSynchronizer ZeroSessionSnapshotsSynchronizer { get; }
			AicSessionSnapshotsSynchronizer AicSessionSnapshotsSynchronizer { get; }
			IProvider<IContainerSessionsExtended> SitLocalSessionsProvider { get; }
			bool IsForTeams { get; }
		}

		/// <summary>
		/// The task implementations this manager runs; each is paired with an argument builder and
		/// a result handler where it is scheduled or executed.
		/// </summary>
		public interface ITasks
		{
			ITask<global::Ellavan.Spa.Common.Sit.Task.Container.Synchronize.Arguments, global::Ellavan.Spa.Common.Sit.Task.Container.Synchronize.Report> Synchronize { get; }

			ITask<global::Ellavan.Spa.Common.Sit.Task.Container.Collect.Arguments, Ellavan.Spa.Common.Sit.Task.Container.Collect.Report> StartCollect { get; }
			ITask<global::Ellavan.Spa.Common.Sit.Task.Container.CollectItem.Arguments, global::Ellavan.Spa.Common.Sit.Task.Container.CollectItem.Report> StartCollectItem { get; }
			ITask<global::Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems.Arguments, global::Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems.Report> StartCollectFailedItems { get; }
			ITask<global::Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics.Arguments, global::Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics.Report> CollectUsageStatistics { get; }

			ITask<global::Ellavan.Spa.Common.Sit.Task.Container.UploadToZeroSession.Arguments, Ellavan.Spa.Common.Sit.Task.Container.UploadToZeroSession.Report> UploadToZeroSession { get; }
			ITask<global::Ellavan.Spa.Common.Sit.Task.Container.RemoveFromZeroSession.Arguments, global::Ellavan.Spa.Common.Sit.Task.Container.RemoveFromZeroSession.Report> ClearZeroSession { get; }

			ITask<global::Ellavan.Spa.Common.Sit.Task.Container.UploadZeroSessionToDatabase.Arguments, global::Ellavan.Spa.Common.Sit.Task.Container.UploadZeroSessionToDatabase.Report> UploadZeroSessionToDatabase { get; }
			ITask<global::Ellavan.Spa.Common.Sit.Task.Container.CreateHistoricalSession.Arguments, global::Ellavan.Spa.Common.Sit.Task.Container.CreateHistoricalSession.Report> CreateHistoricalSession { get; }
			ITask<global::Ellavan.Spa.Common.Sit.Task.Container.UploadToRemoteStorage.Arguments, Ellavan.Spa.Common.Sit.Task.Container.UploadToRemoteStorage.Report> UploadHistoricalSession { get; }
			ITask<global::Ellavan.Spa.Common.Sit.Task.Container.ClearRemoteStorage.Arguments, Ellavan.Spa.Common.Sit.Task.Container.ClearRemoteStorage.Report> ClearRemoteStorage { get; }
			ITask<global::Ellavan.Spa.Common.Sit.Task.Container.UploadMetricsToAuditCore.Arguments, EmptyReport> UploadMetrics { get; }
		}

		#endregion

		#region public events

		/// <summary>
		/// Raised from HandleUploadZeroSessionToDatabase only when a run's report lists uploaded
		/// snapshots.
		/// </summary>
		public event EventHandler OnZeroSessionUploadedToDatabase;

		/// <summary>
		/// Raised from HandleUploadToRemoteStorage only when a run's report lists uploaded
		/// historical sessions.
		/// </summary>
		public event EventHandler OnHistoricalSessionUploadedOnRemoteStorage;

		#endregion

		#region public properties

		/// <summary>
		/// Exposes the database facade itself under this interface; no separate uploader object is
		/// created.
		/// </summary>
		public IHistoricalSessionsUploader HistoricalSessionsUploader => _parameters.DatabaseFacade;

		#endregion

		#region ctor

		/// <summary>
		/// The three required collaborators are checked for null and kept. The custom-task set
		/// starts empty and the database is marked as not started, so the first HandleConfiguration
		/// decides whether to start it. The risk-assessment provider is refreshed before it is
		/// read, so the initial flag is current.
		/// </summary>
		protected ContainerTaskManager(
			Guid container,
			bool isForTeams,
			ITasks tasks,
			IParameters parameters,
			ITaskExecutor<HostItemKey> uploadZeroSessionToDatabaseExecutor,
			ITaskExecutor<Context> taskExecutor,
			ITaskScheduler<Context> scheduler,
			ILog logger,
			CancellationToken cancellationToken)
			: base(taskExecutor, scheduler, parameters.CommonStatus, parameters.AicCommonStatus, logger, cancellationToken)
		{
			this.container = container;
			this.isForTeams = isForTeams;
			_tasks = Throw.IfNullElseReturn(tasks, nameof(tasks));
			_parameters = Throw.IfNullElseReturn(parameters, nameof(parameters));
			this.uploadZeroSessionToDatabaseExecutor = Throw.IfNullElseReturn(uploadZeroSessionToDatabaseExecutor, nameof(uploadZeroSessionToDatabaseExecutor));
			_innerCustomTasks = new LockableHashSetWrapper<Context>();
			_isDbStarted = false;
			parameters.IsRiskAssessmentEnabledProvider.Refresh();
			this.isRiskAssessmentEnabled = parameters.IsRiskAssessmentEnabledProvider.Get();
		}

		#endregion

		#region public methods

		/// <summary>
		/// Runs one CollectItem task at once rather than on a schedule. recordsSource is captured
		/// by the lambda, so the subclass builds the arguments only when ExecuteTask invokes the
		/// delegate.
		/// </summary>
		public void Collect(string recordsSource)
		{
			ExecuteTask<global::Ellavan.Spa.Common.Sit.Task.Container.CollectItem.Arguments, global::Ellavan.Spa.Common.Sit.Task.Container.CollectItem.Report>(
				Context.CollectItem,
				_tasks.StartCollectItem,
				() => GetStartCollectItemArguments(recordsSource),
				HandleStartCollectItem,
				false);
		}

		/// <summary>
		/// Immediate execution as in Collect. Neither this context nor CollectItem is ever added to
		/// _innerCustomTasks, so a stop reaches them only through CancelTaskExecutionIfExecuting in
		/// the graceful-stop sequence.
		/// </summary>
		public void CollectFailedItems()
		{
			ExecuteTask<global::Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems.Arguments, global::Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems.Report>(
				Context.CollectFailedItems,
				_tasks.StartCollectFailedItems,
				GetStartCollectFailedItemsArguments,
				HandleStartCollectFailedItems,
				false);
		}

		/// <summary>
		/// The custom tasks are not started here; they wait for HandleConfiguration.
		/// </summary>
		protected override void StartTaskCore()
		{
			logger.Info("Starting all scheduled tasks");
			StartScheduledTasks();
		}

		/// <summary>
		/// The recurring Synchronize schedule is cancelled before the other tasks and the database
		/// are stopped with the given timeout.
		/// </summary>
		protected override void StopTaskCore(TimeSpan timeout)
		{
			logger.Info("Stopping all scheduled tasks");
			StopAllScheduledTasks();
			StopAllOtherTasks(timeout);
		}

		/// <summary>
		/// The zero-session executor is not given to the base constructor, so it is disposed here
		/// before base disposal.
		/// </summary>
		public override void Dispose()
		{
			uploadZeroSessionToDatabaseExecutor.Dispose();
			base.Dispose();
		}

		#endregion

		#region private methods

		/// <summary>
		/// AverageTimeout (10 seconds) fills the timing position until HandleConfiguration sets the
		/// configured SynchronizationPeriod.
		/// </summary>
		private void StartScheduledTasks()
		{
			ScheduleTask<Ellavan.Spa.Common.Sit.Task.Container.Synchronize.Arguments, Ellavan.Spa.Common.Sit.Task.Container.Synchronize.Report>(
				Context.Synchronize,
				GetAverageTimeout(),
				_tasks.Synchronize,
				GetSynchronizeArguments,
				HandleSynchronize,
				true, true, false);
		}

		private void SetContainerStorageUpdatePeriod(TimeSpan newPeriod)
		{
			SetScheduledTaskPeriod(Context.Synchronize, newPeriod);
		}

		private void StopAllScheduledTasks()
		{
			CancelScheduledTask(Context.Synchronize);
		}

		/// <summary>
		/// Subclasses build the arguments for each task kind; these are passed as delegates, so
		/// they run when a task is started rather than when it is scheduled.
		/// </summary>
		protected abstract Ellavan.Spa.Common.Sit.Task.Container.Collect.Arguments GetStartCollectArguments();
		protected abstract global::Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems.Arguments GetStartCollectFailedItemsArguments();
		protected abstract global::Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics.Arguments GetCollectUsageStatisticsArguments();
		protected abstract global::Ellavan.Spa.Common.Sit.Task.Container.CollectItem.Arguments GetStartCollectItemArguments(string recordsSource);
		protected abstract global::Ellavan.Spa.Common.Sit.Task.Container.Synchronize.Arguments GetSynchronizeArguments();

		/// <summary>
		/// Applies one configuration in a fixed order. It computes the needed custom tasks, stops
		/// those no longer needed (subclass ordinal tasks included), and schedules or reperiods the
		/// needed ones. Then it lets the subclass start its own tasks, starts or stops the
		/// database, runs the subclass hook, and resets the Synchronize period. If either
		/// configuration or the usage-statistics section is null, nothing changes.
		/// </summary>
		internal void HandleConfiguration(bool proceedTasks, bool proceedTimeouts, CommonConfiguration commonSettings, ContainerConfiguration containerConfiguration)
		{
			if (commonSettings == null || containerConfiguration == null || commonSettings.UsageStatisticsConfiguration == null)
				return;

			var customTasksToPossibleProceed = GetCustomTasksNeededForState(proceedTasks, commonSettings.UsageStatisticsConfiguration.Enabled);
			StopUnnecessaryCustomTasks(customTasksToPossibleProceed, proceedTasks, containerConfiguration.AicEnabled);

			ScheduleOrUpdateCustomTasks(customTasksToPossibleProceed, commonSettings, containerConfiguration);

			StartOrProcessOrdinalCustomTasks(commonSettings, containerConfiguration);

			HandleDb(proceedTasks, containerConfiguration, GetFastTimeout());

			HandleConfigurationCustom(proceedTasks, proceedTimeouts, commonSettings, containerConfiguration);

			SetContainerStorageUpdatePeriod(containerConfiguration.TimeoutsSettings.SynchronizationPeriod);

			// The risk-assessment flag is refreshed last, so the task set computed above used the
			// previous value. A change affects the needed-task set only on the next call, though
			// the result handlers see it as soon as it is stored.
			if (proceedTasks)
			{
				_parameters.IsRiskAssessmentEnabledProvider.Refresh();

				isRiskAssessmentEnabled = _parameters.IsRiskAssessmentEnabledProvider.Get();
			}
		}

		/// <summary>
		/// Subclass hook for its own ordinal tasks, called after the shared custom tasks have been
		/// stopped and scheduled.
		/// </summary>
		protected abstract void StartOrProcessOrdinalCustomTasks(CommonConfiguration commonSettings, ContainerConfiguration settings);

		protected abstract void StopAllScheduledOrdinalCustomTasks();

		protected abstract void StopUnnecessaryOrdinalCustomTasks(bool proceedTasks, bool aicEnabled);

		protected abstract void HandleConfigurationCustom(bool proceedTasks, bool proceedTimeouts, CommonConfiguration commonSettings, ContainerConfiguration settings);

		/// <summary>
		/// The database runs only while tasks proceed in Teams mode; _isDbStarted keeps Start and
		/// Stop from being repeated. While it runs, each call also checks whether the item set has
		/// shrunk. Stopping from here waits FastTimeout (5 seconds).
		/// </summary>
		private void HandleDb(bool proceedTasks, ContainerConfiguration settings, TimeSpan fastTimeout)
		{
			if (proceedTasks && this.isForTeams)
			{
				if (!_isDbStarted)
				{
					_parameters.DatabaseFacade.Start();
					_isDbStarted = true;
				}
				UpdateZeroSessionExpirationPeriod(settings);
			}
			else
			{
				if (_isDbStarted)
				{
					_parameters.DatabaseFacade.Stop(fastTimeout);
					_isDbStarted = false;
				}
			}
		}

		private void UpdateZeroSessionExpirationPeriod(ContainerConfiguration settings)
		{
			// The first call only records the settings, because lastConfiguration is still null
			// and the comparison returns false.
			if (IsRemovingPeriodUpdated(lastConfiguration, settings))
				ForceScheduledTask(Context.RemoveFromZeroSession);

			lastConfiguration = settings;
		}

		/// <summary>
		/// Returns true only when some item key of the last configuration is missing from the
		/// current one; added keys alone give false. Last {A, B} and current {A, C} gives true at
		/// B, while last {A} and current {A, C} gives false. A null on either side gives false.
		/// </summary>
		private static bool IsRemovingPeriodUpdated(ContainerConfiguration last, ContainerConfiguration current)
		{
			if (last == null || current == null)
				return false;

			foreach (var os in last.ItemConfigurationMap.Keys)
			{
				if (!current.ItemConfigurationMap.Keys.Contains(os))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Caps the period at ReportAggregationTimeout: a configured 30 minutes becomes 10, while 5
		/// minutes stays 5.
		/// </summary>
		private static TimeSpan GetCreatingPeriod(ContainerConfiguration settings)
		{
			return settings.TimeoutsSettings.CreatingHistoricalSessionsPeriod > GetReportAggregationTimeout() 
				? GetReportAggregationTimeout() 
				: settings.TimeoutsSettings.CreatingHistoricalSessionsPeriod;
		}

		/// <summary>
		/// A context already tracked only has its period refreshed. An untracked one is scheduled,
		/// and it becomes tracked only if the current mode recognises it.
		/// </summary>
		private void ScheduleOrUpdateCustomTasks(HashSet<Context> customTasks, CommonConfiguration commonSettings, ContainerConfiguration containerConfiguration)
		{
			foreach (Context task in customTasks)
			{
				if (_innerCustomTasks.Contains(task))
				{
					 UpdateInnerCustomTask(task, containerConfiguration, commonSettings);
				}
				else
				{
					ScheduleInnerCustomTaskIfNotScheduled(task, containerConfiguration, commonSettings);
				}
			}
		}

		/// <summary>
		/// Selects the tracked contexts that the new state no longer needs and stops them through
		/// the graceful sequence, letting the subclass stop its own unneeded tasks in the middle.
		/// </summary>
		private void StopUnnecessaryCustomTasks(ISet<Context> customTasks, bool proceedTasks, bool aicEnabled)
		{
			var tasksScheduled = _innerCustomTasks.Get().Where(x => !customTasks.Contains(x)).ToHashSet();

			HandleCustomTasksToBeGracefullyStopped(tasksScheduled, () => StopUnnecessaryOrdinalCustomTasks(proceedTasks, aicEnabled));
		}

		/// <summary>
		/// Stops in a fixed order. First go the Collect and CollectUsageStatistics schedules, then
		/// any running CollectItem or CollectFailedItems execution, then the usage-statistics set,
		/// then the caller's action, and last the TaskContextListForAnyState tasks. StopCustomTasks
		/// skips contexts no longer tracked, so a context in two sets is stopped at its first step
		/// only.
		/// </summary>
		private void HandleCustomTasksToBeGracefullyStopped(HashSet<Context> possibleCustomTasks, Action handleCustomTasksToBeGracefullyStopped)
		{
			var teamsTasksToBeStopped = possibleCustomTasks.Where(x => TaskContextListForTeamsState.Contains(x)).ToHashSet();
			StopCustomTasks(teamsTasksToBeStopped);

			IEnumerable<Context> customTasksToCancel = possibleCustomTasks
				.Where(x => TaskContextListForClassicState.Contains(x))
				.ToHashSet();

			// These contexts are run on demand rather than scheduled, so their current execution
			// is cancelled instead of a schedule.
			foreach (var task in customTasksToCancel)
				CancelTaskExecutionIfExecuting(task);

			var customTasksToBeStopped = possibleCustomTasks.Where(x => TaskContextListForAnyStateIgnoringTurnOffState.Contains(x)).ToHashSet();
			StopCustomTasks(customTasksToBeStopped);
			handleCustomTasksToBeGracefullyStopped();

			var customTasksToBeRemoved = possibleCustomTasks.Where(x => TaskContextListForAnyState.Contains(x)).ToHashSet();
			StopCustomTasks(customTasksToBeRemoved);
		}

		/// <summary>
		/// Inactive: only CollectUsageStatistics, and only with usage statistics enabled. Active in
		/// Teams mode: Collect and CollectUsageStatistics, the latter even with usage statistics
		/// disabled. Active otherwise: those two plus the five TaskContextListForAnyState contexts,
		/// plus UploadMetricsToAuditCore when risk assessment is on, which makes eight.
		/// </summary>
		private HashSet<Context> GetCustomTasksNeededForState(bool isActive, bool isUsageStatisticsEnabled)
		{
			var tasks = new HashSet<Context>();
			
			if (isUsageStatisticsEnabled)
				tasks.AddRange(TaskContextListForAnyStateIgnoringTurnOffState);

			if (isForTeams && isActive)
			{
				tasks.AddRange(TaskContextListForTeamsState);
				return tasks;
			}

			if (isActive)
			{
				tasks.AddRange(TaskContextListForAnyState);
				tasks.AddRange(TaskContextListForTeamsState);

				if (isRiskAssessmentEnabled)
					tasks.AddRange(TaskContextListForTeamsStateWithRiskAssessment);
			}
			return tasks;
		}

		/// <summary>
		/// Full shutdown path. Every tracked context, plus the classic on-demand contexts, goes
		/// through the graceful sequence, with all subclass ordinal schedules stopped in the
		/// middle. The database is then stopped with the caller's timeout rather than FastTimeout.
		/// </summary>
		private void StopAllOtherTasks(TimeSpan timeout)
		{
			logger.Info("Stopping running tasks");
			HashSet<Context> tasks = _innerCustomTasks.Get();
			tasks.AddRange(TaskContextListForClassicState);
			HandleCustomTasksToBeGracefullyStopped(tasks, StopAllScheduledOrdinalCustomTasks);

			if (_isDbStarted)
			{
				_parameters.DatabaseFacade.Stop(timeout);
				_isDbStarted = false;
			}
		}

		/// <summary>
		/// Only tracked contexts are touched. Each is stopped and then removed from tracking, so a
		/// later HandleConfiguration can schedule it again.
		/// </summary>
		private void StopCustomTasks(IEnumerable<Context> customTasks)
		{
			foreach (var task in customTasks)
			{
				if (_innerCustomTasks.Contains(task))
				{
					StopInnerCustomTask(task);
					_innerCustomTasks.Remove(task);
				}
			}
		}

		/// <summary>
		/// Teams mode knows only Collect and CollectUsageStatistics. Any other context returns
		/// without being tracked, so it is offered again on the next configuration.
		/// </summary>
		private void ScheduleInnerCustomTaskIfNotScheduled(Context task, ContainerConfiguration containerConfiguration, CommonConfiguration commonSettings)
		{
			if (_innerCustomTasks.Contains(task))
				return;

			if (isForTeams)
			{
				if (!TryToScheduleTeamsCustomTask(task, containerConfiguration, commonSettings))
					return;
			}
			else if (!TryToScheduleClassicCustomTask(task, containerConfiguration, commonSettings))
				return;

			_innerCustomTasks.Add(task);
			logger.Debug($"{task} task scheduled.");
		}

		/// <summary>
		/// Returns false for a context it has no schedule for. Collect goes through the
		/// collection-time logic rather than a fixed period.
		/// </summary>
		private bool TryToScheduleClassicCustomTask(Context task, ContainerConfiguration settings, CommonConfiguration commonSettings)
		{
			switch (task)
			{
				case Context.Collect:
					ScheduleOrProcessCollectTask(settings);
					break;

				case Context.RemoveFromZeroSession:
					ScheduleTaskIfNotScheduled<Ellavan.Spa.Common.Sit.Task.Container.RemoveFromZeroSession.Arguments, Ellavan.Spa.Common.Sit.Task.Container.RemoveFromZeroSession.Report>(
						task, settings.TimeoutsSettings.RemovingFromZeroSessionPeriod,
						_tasks.ClearZeroSession,
						GetClearZeroSessionArguments,
						HandleRemoveFromZeroSession,
						true, true);
					break;

				case Context.UploadZeroSessionToDatabase:
					ScheduleTaskIfNotScheduled<Ellavan.Spa.Common.Sit.Task.Container.UploadZeroSessionToDatabase.Arguments, Ellavan.Spa.Common.Sit.Task.Container.UploadZeroSessionToDatabase.Report>(
						task,
						settings.TimeoutsSettings.UploadingZeroSessionToDbPeriod,
						_tasks.UploadZeroSessionToDatabase,
						GetUploadZeroSessionToDatabaseArguments,
						HandleUploadZeroSessionToDatabase,
						true, true);
					break;

				case Context.CreateHistoricalSession:
					ScheduleTaskIfNotScheduled<Ellavan.Spa.Common.Sit.Task.Container.CreateHistoricalSession.Arguments, Ellavan.Spa.Common.Sit.Task.Container.CreateHistoricalSession.Report>(
						task,
						GetCreatingPeriod(settings),
						_tasks.CreateHistoricalSession,
						GetCreateHistoricalSessionArguments,
						HandleCreateHistoricalSession,
						true, true);
					break;

				case Context.UploadToRemoteStorage:
					ScheduleTaskIfNotScheduled<Ellavan.Spa.Common.Sit.Task.Container.UploadToRemoteStorage.Arguments, Ellavan.Spa.Common.Sit.Task.Container.UploadToRemoteStorage.Report>(
						task, 
						settings.TimeoutsSettings.UploadingToRemoteStoragePeriod,
						_tasks.UploadHistoricalSession,
						GetUploadHistoricalSessionArguments,
						HandleUploadToRemoteStorage,
						true, true);
					break;

				case Context.ClearRemoteStorage:
					ScheduleTaskIfNotScheduled<Ellavan.Spa.Common.Sit.Task.Container.ClearRemoteStorage.Arguments, Ellavan.Spa.Common.Sit.Task.Container.ClearRemoteStorage.Report>(
						task,
						settings.TimeoutsSettings.ClearRemoteSessionStoragePeriod,
						_tasks.ClearRemoteStorage,
						GetClearRemoteStorageArguments,
						HandleClearRemoteStorage,
						true, true);
					break;

				// The flag after the handler is false here but true in the Teams branch. Otherwise
				// both branches schedule usage statistics the same way, using the common
				// configuration's SendPeriod.
				case Context.CollectUsageStatistics:
					ScheduleTaskIfNotScheduled<Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics.Arguments, Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics.Report>(
						Context.CollectUsageStatistics, commonSettings.UsageStatisticsConfiguration.SendPeriod,
						_tasks.CollectUsageStatistics,
						GetCollectUsageStatisticsArguments,
						HandleCollectUsageStatistics,
						false,
						true);
					break;

				// No result handler is given, so a run of this task triggers nothing afterwards.
				// It is forced early from the zero-session result handlers instead.
				case Context.UploadMetricsToAuditCore:
					ScheduleTaskIfNotScheduled<Ellavan.Spa.Common.Sit.Task.Container.UploadMetricsToAuditCore.Arguments, EmptyReport>(
						Context.UploadMetricsToAuditCore,
						settings.TimeoutsSettings.UploadingMetricsToAuditCorePeriod,
						_tasks.UploadMetrics,
						GetUploadMetricsToAuditCoreTaskArguments,
						null,
						true,
						true);
					break;

				default:
					return false;
			}

			return true;
		}

		/// <summary>
		/// Teams counterpart of the classic branch; returning false leaves the context untracked.
		/// </summary>
		private bool TryToScheduleTeamsCustomTask(Context task, ContainerConfiguration settings, CommonConfiguration commonSettings)
		{
			switch (task)
			{
				case Context.Collect:
					ScheduleOrProcessCollectTask(settings);
					break;

				case Context.CollectUsageStatistics:
					ScheduleTaskIfNotScheduled<Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics.Arguments, Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics.Report>(
						Context.CollectUsageStatistics, commonSettings.UsageStatisticsConfiguration.SendPeriod,
						_tasks.CollectUsageStatistics,
						GetCollectUsageStatisticsArguments,
						HandleCollectUsageStatistics,
						true,
						true);
					break;

				default:
					return false;
			}

			return true;
		}

		/// <summary>
		/// Only reperiods a tracked context when both configurations are present. Collect is handed
		/// to UpdateCollectTask, which reschedules only if its start time or period changed. Each
		/// other known context gets its configured period, and an unknown one is left unchanged.
		/// </summary>
		private void UpdateInnerCustomTask(Context task, ContainerConfiguration settings, CommonConfiguration commonSettings)
		{
			if (!_innerCustomTasks.Contains(task) || settings == null || commonSettings == null)
				return;

			TimeSpan updatedPeriod;
			switch (task)
			{
				case Context.Collect:
					UpdateCollectTask(settings.CollectSettings);
					return;
				case Context.CollectUsageStatistics:
					updatedPeriod = commonSettings.UsageStatisticsConfiguration.SendPeriod;
					break;
				case Context.RemoveFromZeroSession:
					updatedPeriod = settings.TimeoutsSettings.RemovingFromZeroSessionPeriod;
					break;
				case Context.UploadZeroSessionToDatabase:
					updatedPeriod = settings.TimeoutsSettings.UploadingZeroSessionToDbPeriod;
					break;
				case Context.CreateHistoricalSession:
					// The same cap applied by GetCreatingPeriod when the task is first scheduled
					// is applied here.
					updatedPeriod = GetCreatingPeriod(settings);
					break;
				case Context.UploadToRemoteStorage:
					updatedPeriod = settings.TimeoutsSettings.UploadingToRemoteStoragePeriod;
					break;
				case Context.ClearRemoteStorage:
					updatedPeriod = settings.TimeoutsSettings.ClearRemoteSessionStoragePeriod;
					break;
				case Context.UploadMetricsToAuditCore:
					updatedPeriod = settings.TimeoutsSettings.UploadingMetricsToAuditCorePeriod;
					break;
				default:
					return;
			}
			SetScheduledTaskPeriod(task, updatedPeriod);
		}

		/// <summary>
		/// Cancels the schedule of a known context. An unknown one is only logged, and
		/// StopCustomTasks still removes it from tracking afterwards.
		/// </summary>
		private void StopInnerCustomTask(Context task)
		{
			switch (task)
			{
				case Context.Collect:
				case Context.CollectUsageStatistics:
				case Context.UploadToZeroSession:
				case Context.RemoveFromZeroSession:
				case Context.RemoveFromTeamsSession:
				case Context.UploadZeroSessionToDatabase:
				case Context.CreateHistoricalSession:
				case Context.UploadToRemoteStorage:
				case Context.ClearRemoteStorage:
				case Context.UploadMetricsToAuditCore:
					CancelTaskIfScheduled(task);
					logger.Debug($"{task} task stopped.");
					break;
				default:
					logger.Error($"{task} task not stopped because it is unknown");
					break;
			}
		}

		/// <summary>
		/// Builds a new arguments object on each call from the container id and the shared
		/// parameter objects; virtual so subclasses can replace it.
		/// </summary>
		protected virtual UploadZeroSessionToDatabase.Arguments GetUploadZeroSessionToDatabaseArguments()
		{
			return new UploadZeroSessionToDatabase.Arguments(
				container,
				_parameters.DatabaseFacade
				);
		}

		/// <summary>
		/// The only builder here that also passes isForTeams to its task.
		/// </summary>
		protected virtual RemoveFromZeroSession.Arguments GetClearZeroSessionArguments()
		{
			return new Ellavan.Spa.Common.Sit.Task.Container.RemoveFromZeroSession.Arguments(
				container,
				isForTeams,
				_parameters.ContainerConfigurationProvider,
				_parameters.SitLocalSessionsProvider,
				_parameters.ZeroSessionSnapshotsSynchronizer);
		}

		protected virtual CreateHistoricalSession.Arguments GetCreateHistoricalSessionArguments()
		{
			return new Ellavan.Spa.Common.Sit.Task.Container.CreateHistoricalSession.Arguments(
				container,
				_parameters.CollectionDataStorage,
				_parameters.ContainerConfigurationProvider,
				_parameters.SitLocalSessionsProvider,
				_parameters.ZeroSessionSnapshotsSynchronizer);
		}

		protected virtual Ellavan.Spa.Common.Sit.Task.Container.UploadToRemoteStorage.Arguments GetUploadHistoricalSessionArguments()
		{
			return new Ellavan.Spa.Common.Sit.Task.Container.UploadToRemoteStorage.Arguments(
				container,
				_parameters.SitLocalSessionsProvider,
				_parameters.RemoteSessionsProvider);
		}

		protected virtual ClearRemoteStorage.Arguments GetClearRemoteStorageArguments()
		{
			return new Ellavan.Spa.Common.Sit.Task.Container.ClearRemoteStorage.Arguments(
				container,
				_parameters.CommonConfigurationProvider,
				_parameters.RemoteSessionsProvider);
		}

		protected Ellavan.Spa.Common.Sit.Task.Container.UploadMetricsToAuditCore.Arguments GetUploadMetricsToAuditCoreTaskArguments()
		{
			return new Ellavan.Spa.Common.Sit.Task.Container.UploadMetricsToAuditCore.Arguments(
				container,
				_parameters.RiskAssessmentServiceProxyController,
				_parameters.ZeroSessionSnapshotsSynchronizer,
				_parameters.SitLocalSessionsProvider);
		}

		/// <summary>
		/// The first Collect run is scheduled with the delay until the next collection time. After
		/// each run the period is reset to the configured Period from lastCollectSettings, so later
		/// runs repeat at that interval.
		/// </summary>
		protected virtual void HandleStartCollect(TaskResult result, Ellavan.Spa.Common.Sit.Task.Container.Collect.Report report)
		{
			SetScheduledTaskPeriod(Context.Collect, lastCollectSettings.Period);
		}

		/// <summary>
		/// Forces an early upload when a historical session was created, instead of waiting for the
		/// UploadToRemoteStorage period.
		/// </summary>
		protected virtual void HandleCreateHistoricalSession(TaskResult result, Ellavan.Spa.Common.Sit.Task.Container.CreateHistoricalSession.Report report)
		{
			if (report.HistoricalSessionCreated)
				ForceScheduledTask(Context.UploadToRemoteStorage);
		}

		protected virtual void HandleCollectUsageStatistics(TaskResult result, Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics.Report report)
		{}
		
		/// <summary>
		/// Only logs the result; no further task is forced.
		/// </summary>
		protected void HandleUploadToTeamsSessionTaskResult(TaskResult result, Ellavan.Spa.Common.Sit.Task.Container.UploadToZeroSession.Report report)
		{
			LogTaskResult(Context.UploadToTeamsSession, result, report);
		}

		protected void HandleUploadToAicSessionTaskResult(TaskResult result, Ellavan.Spa.Common.Sit.Task.Container.UploadToZeroSession.Report report)
		{
		}

		/// <summary>
		/// A successful upload forces the database upload to run now and, with risk assessment on,
		/// the metrics upload too. A failed upload leaves both on their normal periods.
		/// </summary>
		protected void HandleUploadToZeroSessionTaskResult(TaskResult result, Ellavan.Spa.Common.Sit.Task.Container.UploadToZeroSession.Report report)
		{
			LogTaskResult(Context.UploadToZeroSession, result, report);
			if (report.IsUploadSucceeded)
			{
				ForceScheduledTask(Context.UploadZeroSessionToDatabase);

				if (isRiskAssessmentEnabled)
				{
					ForceScheduledTask(Context.UploadMetricsToAuditCore);
				}
			}
		}

		/// <summary>
		/// Metrics are refreshed only after a removal whose result is Succeeded, and only with risk
		/// assessment on.
		/// </summary>
		protected void HandleRemoveFromZeroSession(TaskResult result, Ellavan.Spa.Common.Sit.Task.Container.RemoveFromZeroSession.Report report)
		{
			if (isRiskAssessmentEnabled 
				&& result == TaskResult.Succeeded)
			{
				ForceScheduledTask(Context.UploadMetricsToAuditCore);
			}
		}

		protected void HandleRemoveFromTeamsZeroSession(TaskResult result, Ellavan.Spa.Common.Sit.Task.Container.RemoveFromZeroSession.Report report)
		{
		}

		protected virtual void HandleUploadZeroSessionToDatabase(TaskResult result, Ellavan.Spa.Common.Sit.Task.Container.UploadZeroSessionToDatabase.Report report)
		{
			if (report.UploadedSnapshots.AnyFast())
				OnZeroSessionUploadedToDatabase?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void HandleUploadToRemoteStorage(TaskResult result, Ellavan.Spa.Common.Sit.Task.Container.UploadToRemoteStorage.Report report)
		{
			if (report.UploadedHistoricalSessions.AnyFast())
				OnHistoricalSessionUploadedOnRemoteStorage?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void HandleSynchronize(TaskResult result, global::Ellavan.Spa.Common.Sit.Task.Container.Synchronize.Report report)
		{
		}

		protected virtual void HandleStartCollectItem(TaskResult result, global::Ellavan.Spa.Common.Sit.Task.Container.CollectItem.Report report)
		{
		}

		protected virtual void HandleStartCollectFailedItems(TaskResult result, global::Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems.Report report)
		{
		}

		protected virtual void HandleClearRemoteStorage(TaskResult result, global::Ellavan.Spa.Common.Sit.Task.Container.ClearRemoteStorage.Report report)
		{
		}

		/// <summary>
		/// Runs on the separate executor, keyed by the item rather than by Context. The arguments
		/// are built inside the lambda when the executor runs it, with databaseEvent false. The
		/// state that BeginExecute returns is only logged.
		/// </summary>
		protected virtual void ExecuteUploadSnapshotsToZeroSession(HostItemKey itemKey, IEnumerable<string> authorizationTokens, IProvider<IContainerSessionsExtended> sitLocalSessionsProvider)
		{
			var status = uploadZeroSessionToDatabaseExecutor.BeginExecute(
				token => _tasks.UploadToZeroSession.Execute(
					GetUploadToZeroSessionTaskArguments(itemKey, authorizationTokens, sitLocalSessionsProvider, false),
					GetStatusRegistrator(Context.UploadToZeroSession),
					HandleUploadToZeroSessionTaskResult,
					token),
				itemKey);
			logger.InfoFormat("{0} task state after start to execute is {1}", Context.UploadToZeroSession, status);
		}

		/// <summary>
		/// databaseEvent is passed through as given; ExecuteUploadSnapshotsToZeroSession always
		/// passes false.
		/// </summary>
		protected virtual UploadToZeroSession.Arguments GetUploadToZeroSessionTaskArguments(HostItemKey itemKey, IEnumerable<string> authorizationTokens, IProvider<IContainerSessionsExtended> sitLocalSessionsProvider, bool databaseEvent)
		{
			return new UploadToZeroSession.Arguments(
				container,
				itemKey,
				databaseEvent,
				authorizationTokens,
				sitLocalSessionsProvider,
				_parameters.ZeroSessionSnapshotsSynchronizer);
		}

		#region CollectInnerTask

		/// <summary>
		/// Schedules Collect to first fire after the delay until the next collection time.
		/// isTaskSkipped is true only when stored collection data exists, its settings match the
		/// current ones, and the run due after the last start is already past; it is handed to
		/// ScheduleTask with the delay. lastCollectSettings is recorded after scheduling for
		/// HandleStartCollect and UpdateCollectTask.
		/// </summary>
		private void ScheduleOrProcessCollectTask(ContainerConfiguration settings)
		{
			var lastCollectionData = _parameters.CollectionDataStorage.GetCollectionData();
			var delta = GetCurrentTimeNextTimeDelta(settings.CollectSettings.StartCollection, settings.CollectSettings.Period, DateTime.Now);
			var isTaskSkipped = lastCollectionData != null &&
				!IsSettingsChanged(lastCollectionData.Settings, settings.CollectSettings) &&
				WasCollectTaskSkipped(lastCollectionData.Started, lastCollectionData.Settings.StartCollection, lastCollectionData.Settings.Period, DateTime.Now);

			ScheduleTask<Ellavan.Spa.Common.Sit.Task.Container.Collect.Arguments, Ellavan.Spa.Common.Sit.Task.Container.Collect.Report>(
				Context.Collect, delta, _tasks.StartCollect, GetStartCollectArguments,
				HandleStartCollect, isTaskSkipped, true, false);
			lastCollectSettings = settings.CollectSettings;
		}

		/// <summary>
		/// When the start time or period changed, the period becomes the delay until the next
		/// collection time, so the next run lands on the new schedule; HandleStartCollect then
		/// restores the regular period.
		/// </summary>
		private void UpdateCollectTask(CollectSettings settings)
		{
			if (IsSettingsChanged(lastCollectSettings, settings))
			{
				var delta = GetCurrentTimeNextTimeDelta(settings.StartCollection, settings.Period, DateTime.Now);
				SetScheduledTaskPeriod(Context.Collect, delta);
			}
			lastCollectSettings = settings;
		}

		/// <summary>
		/// Anchors startTime to today's date, read from DateTime.Now rather than from now. It asks
		/// ScheduleUtils for the next collection time from now, and returns how long remains until
		/// then.
		/// </summary>
		protected static TimeSpan GetCurrentTimeNextTimeDelta(TimeSpan startTime, TimeSpan delay, DateTime now)
		{
			var utcStartTime = (DateTime.Now.Date + startTime).ToLocalTime();
			var nextCollectionSchedule = ScheduleUtils.GetNextDataCollectionTime(now.ToLocalTime(), utcStartTime, delay);
			return nextCollectionSchedule - now.ToLocalTime();
		}

		/// <summary>
		/// A missing previous value counts as changed. current must not be null, since its members
		/// are read without a check.
		/// </summary>
		protected bool IsSettingsChanged(CollectSettings last, CollectSettings current)
		{
			return last == null || last.Period != current.Period || last.StartCollection != current.StartCollection;
		}

		/// <summary>
		/// Rebuilds the plan for the day of the last collection and asks for the run that followed
		/// the last collection. It reports a skip when that run time is already before currentTime.
		/// </summary>
		protected static bool WasCollectTaskSkipped(DateTime lastDataCollectionTime, TimeSpan startTime, TimeSpan delay, DateTime currentTime)
		{
			var lastDate = lastDataCollectionTime.ToLocalTime();
			var planOfCurrentDay = lastDate.Date + startTime;
			return ScheduleUtils.GetNextDataCollectionTime(lastDate, planOfCurrentDay, delay) < currentTime.ToLocalTime();
		}
		#endregion

		private static TimeSpan GetFastTimeout()
		{
			return FastTimeout;
		}

		private static TimeSpan GetAverageTimeout()
		{
			return AverageTimeout;
		}

		private static TimeSpan GetReportAggregationTimeout()
		{
			return ReportAggregationTimeout;
		}

		#endregion

		#region protected and private properties and fields

		/// <summary>
		/// Identifies the container in every arguments object built here.
		/// </summary>
		protected readonly Guid container;
		protected readonly ITaskExecutor<HostItemKey> uploadZeroSessionToDatabaseExecutor;
		
		/// <summary>
		/// Collect settings last applied; HandleStartCollect reads their period and
		/// UpdateCollectTask compares new settings against them.
		/// </summary>
		protected CollectSettings lastCollectSettings;
		protected CollectSettings lastAicCollectSettings;
		/// <summary>
		/// Configuration seen by the previous Teams-mode database pass; in this class only
		/// UpdateZeroSessionExpirationPeriod reads and writes it.
		/// </summary>
		protected ContainerConfiguration lastConfiguration;
		/// <summary>
		/// Read by GetCustomTasksNeededForState and the result handlers. It is set in the
		/// constructor and refreshed at the end of HandleConfiguration when tasks proceed.
		/// </summary>
		protected bool isRiskAssessmentEnabled;

		private readonly ITasks _tasks;
		private readonly IParameters _parameters;
		/// <summary>
		/// Custom contexts this class has scheduled and not yet stopped. Membership decides between
		/// updating and scheduling, and which contexts a stop touches.
		/// </summary>
		private readonly LockableHashSetWrapper<Context> _innerCustomTasks;
		/// <summary>
		/// True between a DatabaseFacade.Start and the matching Stop.
		/// </summary>
		private bool _isDbStarted;

		/// <summary>
		/// Chooses the Teams scheduling branch, the Teams task set and whether the database may
		/// run.
		/// </summary>
		protected bool isForTeams;
		#endregion

		#region static fields

		/// <summary>
		/// CollectItem and CollectFailedItems run on demand; a stop cancels their current
		/// execution.
		/// </summary>
		private static readonly HashSet<Context> TaskContextListForClassicState = new HashSet<Context> { Context.CollectItem, Context.CollectFailedItems };
		/// <summary>
		/// Needed whenever tasks proceed, in either mode.
		/// </summary>
		private static readonly HashSet<Context> TaskContextListForTeamsState   = new HashSet<Context> { Context.Collect, Context.CollectUsageStatistics };
		/// <summary>
		/// Needed only when tasks proceed outside Teams mode; stopped last in the graceful
		/// sequence.
		/// </summary>
		private static readonly HashSet<Context> TaskContextListForAnyState   = new HashSet<Context> { Context.RemoveFromZeroSession, Context.UploadZeroSessionToDatabase, Context.CreateHistoricalSession, Context.UploadToRemoteStorage, Context.ClearRemoteStorage };
		/// <summary>
		/// Kept while usage statistics are enabled, even when tasks do not proceed.
		/// </summary>
		private static readonly HashSet<Context> TaskContextListForAnyStateIgnoringTurnOffState = new HashSet<Context> { Context.CollectUsageStatistics };
		/// <summary>
		/// Added outside Teams mode when risk assessment is on.
		/// </summary>
		private static readonly HashSet<Context> TaskContextListForTeamsStateWithRiskAssessment = new HashSet<Context> { Context.UploadMetricsToAuditCore };

		/// <summary>
		/// Wait used when HandleDb stops the database.
		/// </summary>
		private static readonly TimeSpan FastTimeout = TimeSpan.FromSeconds(5);

		/// <summary>
		/// Initial Synchronize timing until configuration sets its period.
		/// </summary>
		private static readonly TimeSpan AverageTimeout = TimeSpan.FromSeconds(10);

		/// <summary>
		/// Upper bound on the CreateHistoricalSession period.
		/// </summary>
		private static readonly TimeSpan ReportAggregationTimeout = TimeSpan.FromMinutes(10);

		#endregion
	}
}
