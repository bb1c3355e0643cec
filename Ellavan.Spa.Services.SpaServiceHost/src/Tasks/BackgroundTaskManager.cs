/*
 * Runs a service's background work on timer-driven task managers. A start task builds the shared
 * resources, opens the command host and blocks on one configuration synchronization pass. It then
 * schedules the recurring legacy-data check, configuration synchronization and due-collection
 * scan, and finally starts the wrapped task manager. Per-container default data collection tasks
 * are scheduled from commands, synchronization results and the schedule scan, and their progress
 * is written to health providers and collector status nodes. Every task reads its resources
 * through one lazily built BackgroundTaskManagerResourcesData, and several container id sets are
 * shared by reference with the collection manager, task services and the synchronizer.
 */
namespace Ellavan.Spa.Services.SpaServiceHost.Tasks
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.Linq;
	using Ellavan.AuditCore;
	using Ellavan.AuditCore.ConfigServer;
	using Ellavan.Common.DataPathResolver;
	using Ellavan.Spa.Common;
	using Ellavan.Spa.Common.Collections;
	using Ellavan.Spa.Common.Configurations;
	using Ellavan.Spa.Common.ContextProvider;
	using Ellavan.Spa.Common.Core;
	using Ellavan.Spa.Common.Core.Configurations;
	using Ellavan.Spa.Common.Core.Configurations.Interfaces;
	using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;
	using Ellavan.Spa.Common.Core.Configurations.Nodes;
	using Ellavan.Spa.Common.Core.Health;
	using Ellavan.Spa.Common.Core.License;
	using Ellavan.Spa.Common.Core.Logging;
	using Ellavan.Spa.Common.Core.Storage;
	using Ellavan.Spa.Common.Core.Tasks;
	using Ellavan.Spa.Common.Data;
	using Ellavan.Spa.Common.Holder;
	using Ellavan.Spa.Common.Storage;
	using Ellavan.Spa.Common.Wrappers;
	using Ellavan.Spa.Core;
	using Ellavan.Spa.Core.Common;
	using Ellavan.Spa.Core.Common.Configurations;
	using Ellavan.Spa.Core.Common.Configurations.Nodes;
	using Ellavan.Spa.Core.Configurations;
	using Ellavan.Spa.Core.Configurations.Interfaces.Nodes;
	using Ellavan.Spa.Core.Logging;
	using Ellavan.Spa.Services.SpaServiceHost.Services;
	using Ellavan.Spa.Sit;
	using ServiceTaskStatus = Ellavan.Spa.Services.Interfaces.TaskStatus;
	using ProductConfigurationHelper = Ellavan.Spa.Core.ProductConfigurationHelper;
	using ConfigurationManager = Ellavan.Spa.Core.Configurations.ConfigurationManager;
	using AuditedSystems = Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;

	/// <summary>
	/// Represents a host background task manager.
	/// </summary>
	internal sealed partial class BackgroundTaskManager : Common.Core.Tasks.BackgroundTaskManager, IBackgroundTaskManager, IDisposable
	{
		private static readonly global::Common.Logging.ILog Log = global::Common.Logging.LogManager.GetCurrentClassLogger();

		#region Constants

		/// <summary>
		/// Period of the legacy data check that republishes every collector's status and prunes
		/// stale status nodes.
		/// </summary>
		private readonly TimeSpan checkLegacyDataInterval = new TimeSpan(0, 0, 30);
		/// <summary>
		/// Period of the recurring configuration synchronization task, returned through
		/// GetConfigurationSyncInterval.
		/// </summary>
		private readonly TimeSpan dataSyncPollingInterval = new TimeSpan(0, 0, 10);
		/// <summary>
		/// Start failures with the counter below this value are retried after the short interval.
		/// Once the counter reaches it, OnTaskError waits the long interval and also logs the error
		/// to the health writer.
		/// </summary>
		private readonly int waitingForTaskServiceMaxAttemptCount = 3;
		/// <summary>
		/// Delay before retrying a failed start while the failure counter is below the limit.
		/// </summary>
		private readonly TimeSpan taskServiceSuccessfullyStartedInterval = new TimeSpan(0, 0, 30);
		/// <summary>
		/// Delay before retrying a failed start once the failure counter has reached the limit.
		/// </summary>
		private readonly TimeSpan taskServiceFailedToStartInterval = new TimeSpan(0, 30, 0);
		/// <summary>
		/// Upper bound on how long CheckConfigurationIntegrity blocks the start task while waiting
		/// for the synchronization tasks.
		/// </summary>
		private readonly TimeSpan configurationSyncTimeout = TimeSpan.FromMinutes(10);

		#endregion

		#region Fields

		/// <summary>
		/// Wrapped manager that is started last in InitializeStart, stopped on its own thread in
		/// StopTaskCore and disposed in Dispose when it implements IDisposable.
		/// </summary>
		private readonly Common.Core.Tasks.IBackgroundTaskManager _taskManager;
		private readonly ICreationPolicy<IInitializationData> _initializationDataLazy;
		private readonly IDataSetWriter<LogEventInfo> _rootLogWriter;
		/// <summary>
		/// Per-container collection schedule keyed by container id, read and written only under
		/// _defaultDataCollectionTimesLock. Entries are added, updated and removed by
		/// UpdateDefaultDataCollectionTimes.
		/// </summary>
		private readonly IDictionary<string, DefaultDataCollectionParameters> _defaultDataCollectionTimes = new Dictionary<string, DefaultDataCollectionParameters>();
		private readonly ICreationPolicy<ITimerTaskScheduler> _timerTaskSchedulerCreationPolicy;
		private readonly ICreationPolicy<HealthProviderProxy> _healthProviderProxy;
		private readonly LazyWrapper<BackgroundTaskManagerResourcesData> _backgroundTaskManagerResourcesDataLazy;
		/// <summary>
		/// Container ids marked as triggered. This class only reads the set: it checks it before
		/// rescheduling disabled tasks and passes it to RefreshAllLogWriters, the collection
		/// manager, task services and the synchronizer.
		/// </summary>
		private readonly ConcurrentSet<string> _containerIdsWithTriggeredDefaultDataCollectionTask = new ConcurrentSet<string>();
		/// <summary>
		/// Container ids whose collection task is disabled.
		/// ScheduleDisabledDefaultDataCollectionTask(s) reschedule these unless the same id is also
		/// in the triggered set.
		/// </summary>
		private readonly ConcurrentSet<string> _containerIdsWithDisabledDefaultDataCollectionTask = new ConcurrentSet<string>();
		/// <summary>
		/// Item keys with a disabled collection task, handed to the collection manager and every
		/// TaskService built here.
		/// </summary>
		private readonly ConcurrentSet<HostItemKey> _containerItemsWithDisabledDefaultDataCollectionTask = new ConcurrentSet<HostItemKey>();
		private readonly ILockPolicy _defaultDataCollectionTimesLock = new MonitorResourceLock();
		/// <summary>
		/// Created once by the first InitializeStart, opened on every start attempt, closed in
		/// StopTaskCore and disposed in Dispose.
		/// </summary>
		private TaskServiceHost _taskServiceHost;
		private readonly SimpleTaskManager<BackgroundTaskManager> _startTaskManager;
		private readonly SimpleTaskManager<BackgroundTaskManager> _checkLegacyDataManager;
		private readonly SimpleTaskManager<BackgroundTaskManager> _removeTasksManager;
		/// <summary>
		/// Its runs use the same handlers as the remove-tasks manager, so a run scans schedules and
		/// starts due collections. ScheduleLoadConfigurationTask schedules it with a ten-minute
		/// period.
		/// </summary>
		private readonly SimpleTaskManager<BackgroundTaskManager> _loadConfigurationManager;
		private readonly SynchronizeTaskManager _syncTaskManager;
		private readonly DefaultDataCollectionTaskManager<string> _dataCollectionTaskManager;
		/// <summary>
		/// Lock handed to the account cache built by each synchronization pass.
		/// </summary>
		private readonly ILockPolicy _configSyncLockManager = new MonitorResourceLock();
		/// <summary>
		/// Serializes UpdateCollectorStatus, whose clear, add and execute steps on a
		/// HealthUpdateTask's items must not interleave.
		/// </summary>
		private readonly ILockPolicy _healthUpdateTaskLock = new MonitorResourceLock();
		/// <summary>
		/// Serializes pruning of collector status nodes in ProcessCollectorStatuses.
		/// </summary>
		private readonly ILockPolicy _collectorsSyncLockManager = new MonitorResourceLock();
		/// <summary>
		/// Number of start failures counted by OnTaskError; it selects the retry delay.
		/// </summary>
		private int _waitingForTaskServiceAttemptCount;
		/// <summary>
		/// Set in StopTaskCore's finally block, so later StopTaskCore calls return at once.
		/// Volatile because the stop path and other threads read it without a lock.
		/// </summary>
		private volatile bool _disposed;

		#endregion

		public BackgroundTaskManager(
			Common.Core.Tasks.IBackgroundTaskManager taskManager,
			ICreationPolicy<IInitializationData> initializationDataLazy,
			IDataSetWriter<LogEventInfo> rootLogWriter,
			ICreationPolicy<ITimerTaskScheduler> timerTaskSchedulerCreationPolicy,
			CancellationToken cancellationToken)
			: base(cancellationToken)
		{
			if (initializationDataLazy == null) throw new ArgumentNullException("initializationDataLazy");
			if (rootLogWriter == null) throw new ArgumentNullException("rootLogWriter");
			if (timerTaskSchedulerCreationPolicy == null) throw new ArgumentNullException("timerTaskSchedulerCreationPolicy");

			_initializationDataLazy = initializationDataLazy;
			_rootLogWriter = rootLogWriter;
			_timerTaskSchedulerCreationPolicy = timerTaskSchedulerCreationPolicy;
			_taskManager = taskManager;
			// Passes GetLogWriter as a delegate instead of a writer value. The host-level writer
			// therefore comes from the lazily built resources, not from anything available at
			// construction.
			_healthProviderProxy = new CreationPolicyAdapter<HealthProviderProxy>(GetLogWriter);
			// Resources are built by CreateChangeableResources on the first Get, under its own
			// monitor lock, and reused by every later Get.
			_backgroundTaskManagerResourcesDataLazy = new LazyWrapper<BackgroundTaskManagerResourcesData>(
				CreateChangeableResources, new MonitorResourceLock());

			// Every task manager shares the caller's scheduler policy, the base class threading
			// model and this class's logger. Runs of the start manager go to OnStart, and its
			// failures go to OnTaskError, which reschedules the start.
			_startTaskManager = new SimpleTaskManager<BackgroundTaskManager>(timerTaskSchedulerCreationPolicy, GetThreadingModel(), Log);
			_startTaskManager.TaskExecuted += OnStart;
			_startTaskManager.TaskError += OnTaskError;
			_startTaskManager.TaskCanceled += OnTaskCanceled;

			_checkLegacyDataManager = new SimpleTaskManager<BackgroundTaskManager>(timerTaskSchedulerCreationPolicy, GetThreadingModel(), Log);
			_checkLegacyDataManager.TaskExecuted += OnCheckLegacyData;
			_checkLegacyDataManager.TaskError += OnCheckLegacyDataError;
			_checkLegacyDataManager.TaskCanceled += OnCheckLegacyDataCanceled;

			_removeTasksManager = new SimpleTaskManager<BackgroundTaskManager>(timerTaskSchedulerCreationPolicy, GetThreadingModel(), Log);
			_removeTasksManager.TaskExecuted += OnRemoveUnconfiguredDefaultDataCollectionTasks;
			_removeTasksManager.TaskError += OnRemoveTasksError;
			_removeTasksManager.TaskCanceled += OnRemoveTasksCanceled;

			_loadConfigurationManager = new SimpleTaskManager<BackgroundTaskManager>(timerTaskSchedulerCreationPolicy, GetThreadingModel(), Log);
			_loadConfigurationManager.TaskExecuted += OnRemoveUnconfiguredDefaultDataCollectionTasks;
			_loadConfigurationManager.TaskError += OnRemoveTasksError;
			_loadConfigurationManager.TaskCanceled += OnRemoveTasksCanceled;

			// The synchronization manager has no run handler here, because each scheduled item
			// carries its own SynchronizeTask callback in SynchronizeTaskParameters.
			_syncTaskManager = new SynchronizeTaskManager(timerTaskSchedulerCreationPolicy, GetThreadingModel(), Log);
			_syncTaskManager.TaskCanceled += OnSyncTasksCanceled;
			_syncTaskManager.TaskError += OnSyncTasksError;

			// The collection manager receives the three shared sets by reference and the
			// synchronization manager. Its start and finish events write health records and
			// collector status, and a sync timeout adds an incomplete-sync event.
			_dataCollectionTaskManager = new HostDefaultDataCollectionTaskManager(_containerIdsWithTriggeredDefaultDataCollectionTask, _containerIdsWithDisabledDefaultDataCollectionTask,
				_containerItemsWithDisabledDefaultDataCollectionTask, timerTaskSchedulerCreationPolicy, GetThreadingModel(), _syncTaskManager, Log);
			_dataCollectionTaskManager.TaskCanceled += OnDataCollectionTasksCanceled;
			_dataCollectionTaskManager.TaskError += OnDataCollectionTasksError;
			_dataCollectionTaskManager.TaskStarting += OnDataCollectionTasksStarting;
			_dataCollectionTaskManager.TaskFinished += OnDataCollectionTasksFinished;
			_dataCollectionTaskManager.SynchronizeTaskTimeoutReached += OnSynchronizeTaskTimeoutReached;
		}

		/// <summary>
		/// Raised by OnCommandReceived before the collection is scheduled, with the command node's
		/// name parsed as a Guid.
		/// </summary>
		public event EventHandler<ContainerIdEventArgs> ManualDefaultDataCollectionTriggered;

		/// <summary>
		/// Reading this property builds the shared resources if they do not exist yet.
		/// </summary>
		public ContainerLogWriterFactory ContainerLogWriterFactory => _backgroundTaskManagerResourcesDataLazy.Get().LogWriterFactory;

		/// <summary>
		/// Collection uses a health provider resolved per container when the adapter creates it,
		/// while the synchronization part uses the host-level writer. reportsParametersChanged is
		/// true only for manual commands and for containers whose account changed in
		/// synchronization. The handle returned by ScheduleTask is released at once because the
		/// caller never waits on it.
		/// </summary>
		public void ScheduleDefaultDataCollectionTask(TimeSpan timeout, string containerId, CancellationToken cancellationToken, bool reportsParametersChanged)
		{
			Log.InfoFormat(CultureInfo.InvariantCulture, "Schedule a default data collection task with timeout '{0}' for container '{1}'.", timeout, containerId);

			var healthProviderProxy = new CreationPolicyAdapter<HealthProviderProxy>(() => GetLogWriter(containerId));
			var syncTaskHealthProviderProxy = new CreationPolicyAdapter<HealthProviderProxy>(GetLogWriter);
			var parameters = new DefaultDataCollectionTaskParameters<string>(CreateTask, SynchronizeTask, healthProviderProxy, syncTaskHealthProviderProxy, GetStartDefaultDataCollectionTaskTimeout, containerId, reportsParametersChanged, false);
			
			_dataCollectionTaskManager.ScheduleTask(timeout, parameters, cancellationToken).Release();
		}

		/// <summary>
		/// Fixed one-hour start timeout, passed to the task parameters as a delegate.
		/// </summary>
		private static TimeSpan GetStartDefaultDataCollectionTaskTimeout()
		{
			return TimeSpan.FromHours(1);
		}

		/// <summary>
		/// Builds a short-lived TaskService for one container from the shared resources and runs
		/// one collection. The configuration root, node wrappers and service are disposed when the
		/// call returns. The started callback publishes the collector status with no
		/// last-collection time, and the result is what OnDataCollectionTasksFinished receives.
		/// </summary>
		private DefaultDataCollectionTaskResult CreateTask(IHealthDataProvider healthDataProvider, string containerId, Reference<bool> containerDataProcessed, CancellationToken cancellationToken, bool waitUntilConfigIntegrityCheckFinished, bool moveToTaskManagers)
		{
			Log.DebugFormat(CultureInfo.InvariantCulture, "Starting default data collection task for container '{0}'.", containerId);

			using (var configurationRootNode = _backgroundTaskManagerResourcesDataLazy.Get().ConfigurationRootNode)
			using (var commonSettingsNode = new CommonSettingsNode2(configurationRootNode.GetCommonSettingsNode(), true))
			using (var managedObjectNode = new ManagedObjectNode2(configurationRootNode.GetManagedObjectNode(containerId), true))
			using (var taskService = new Ellavan.Spa.Services.SpaServiceHost.Services.TaskService(containerId, managedObjectNode, _backgroundTaskManagerResourcesDataLazy.Get().DataPathResolver, _backgroundTaskManagerResourcesDataLazy.Get().SpaServiceConfigurationManager,
				CreateConfigurationManager(), _backgroundTaskManagerResourcesDataLazy.Get().LicenseManager,
				healthDataProvider, new ContextStorageDecorator<string, LogEventLevel>(_backgroundTaskManagerResourcesDataLazy.Get().ContainerSitMailEventLevelStorage, containerId), _backgroundTaskManagerResourcesDataLazy.Get().ContainerSitLogEventLevelProvider, _backgroundTaskManagerResourcesDataLazy.Get().ContainerItemsSitLogEventLevelsProvider, () => GetItemsLevels(containerId), GetLogWriter, _containerIdsWithTriggeredDefaultDataCollectionTask,
				_containerItemsWithDisabledDefaultDataCollectionTask, _timerTaskSchedulerCreationPolicy, GetThreadingModel(), CancellationToken, _backgroundTaskManagerResourcesDataLazy.Get().ServicePingConfiguration))
			{
				taskService.OnDefaultDataCollectionStarted += (sender, args) =>
					{
						UpdateCollectorStatus(CreateChangeableHealthUpdateTask(), containerId, null);
					};

				return taskService.ExecuteDefaultDataCollectionTask(waitUntilConfigIntegrityCheckFinished);
			}
		}

		/// <summary>
		/// Refreshes the container's log writer first, then records a collection start event and
		/// marks the task Running with an empty level set before resetting the provider.
		/// </summary>
		private void OnDataCollectionTasksStarting(object sender, DefaultDataCollectionTaskEventArgs<string> e)
		{
			ContainerLogWriterFactory.RefreshLogWriter(e.Context);

			var healthProvider = e.HealthProvider;
			healthProvider.AppendRecord(HostEventsHelper.GetCollectionStartEvent());
			healthProvider.SetDefaultDataCollectionTaskStatus(Common.Core.Tasks.TaskStatus.Running, new HashSet<LogEventLevel>());
			healthProvider.Reset();
		}

		/// <summary>
		/// The completion event is skipped only when a result exists and is canceled, so a null
		/// result still gets one, which is the error event. Both health writes are wrapped so that
		/// a failure does not stop the reschedule check or the status publish, which stamps the
		/// current UTC time as the last collection time.
		/// </summary>
		private void OnDataCollectionTasksFinished(object sender, DefaultDataCollectionTaskFinishEventArgs<string> e)
		{
			var healthDataProvider = e.HealthProvider;
			var result = e.Result;
			if (result == null || !result.IsCanceled)
			{
				ActionHelper.ExecuteNoThrowAction(() => healthDataProvider.AppendRecord(GetCollectionCompleteEvent(result, healthDataProvider)),
					"Unexpected error while trying to log default data collection task finish event.", Log);
			}
			ActionHelper.ExecuteNoThrowAction(() => healthDataProvider.SetDefaultDataCollectionTaskStatus(Common.Core.Tasks.TaskStatus.Completed, GetContainerLevelsForSummaryEvent(healthDataProvider)),
				"Unexpected error while trying to update default data collection task health status.", Log);

			ScheduleDisabledDefaultDataCollectionTask(e.Context);
			UpdateCollectorStatus(CreateChangeableHealthUpdateTask(), e.Context, DateTime.UtcNow);
		}

		/// <summary>
		/// Collects the levels that the provider has not reported. With no errors and no warnings
		/// every level is returned. With only errors it returns {Warning}, with only warnings it
		/// returns {Error, Critical}, and with both it returns an empty set.
		/// </summary>
		private static HashSet<LogEventLevel> GetContainerLevelsForSummaryEvent(HealthProviderProxy healthDataProvider)
		{
			var result = new HashSet<LogEventLevel>();
			if (!healthDataProvider.HasErrors && !healthDataProvider.HasWarnings)
			{
				result.Assign(EnumExtensions.GetValues<LogEventLevel>());
			}
			else
			{
				if (!healthDataProvider.HasErrors)
				{
					result.Add(LogEventLevel.Error);
					result.Add(LogEventLevel.Critical);
				}
				if (!healthDataProvider.HasWarnings)
				{
					result.Add(LogEventLevel.Warning);
				}
			}

			return result;
		}

		/// <summary>
		/// Errors win: the error event is chosen if the provider has errors, the result is null, or
		/// Error or Critical was reported. The null test runs before ReportedLogLevels is read.
		/// Success requires no warnings from either source; otherwise the warning event is chosen.
		/// </summary>
		private static LogEventInfo GetCollectionCompleteEvent(DefaultDataCollectionTaskResult result, HealthProviderProxy healthDataProvider)
		{
			if (healthDataProvider.HasErrors || result == null ||
				result.ReportedLogLevels.Contains(LogEventLevel.Error) || result.ReportedLogLevels.Contains(LogEventLevel.Critical))
			{
				return HostEventsHelper.GetCollectionCompleteErrorEvent();
			}
			else if (!healthDataProvider.HasWarnings && !result.ReportedLogLevels.Contains(LogEventLevel.Warning))
			{
				return HostEventsHelper.GetCollectionCompleteSuccessEvent();
			}
			else
			{
				return HostEventsHelper.GetCollectionCompleteWarningEvent();
			}
		}

		private void OnDataCollectionTasksError(object sender, TaskErrorEventArgs<DefaultDataCollectionTaskParameters<string>> e)
		{
			Log.Error("Unexpected error while processing the default data collection task.");
			// The event context is the task parameters, and their own Context is the container id
			// used to pick the container's health writer.
			var containerId = e.Context.Context;
			LogUnexpectedError(e.GetException(), containerId);
		}

		private void OnDataCollectionTasksCanceled(object sender, TaskCanceledEventArgs<DefaultDataCollectionTaskParameters<string>> e)
		{
			LogUtils.LogOperationCanceled(Log, string.Format(CultureInfo.InvariantCulture, "Default data collection task for container '{0}' canceled.", e.Context.Context));
		}

		/// <summary>
		/// Writes the incomplete synchronization event to the health provider carried by the event
		/// arguments.
		/// </summary>
		private static void OnSynchronizeTaskTimeoutReached(object sender, SynchronizeTaskTimeoutReachedEventArgs e)
		{
			LogUtils.LogEvent(e.HealthProvider, HostEventsHelper.GetIncompleteSyncTaskEvent());
		}

		private static void OnRemoveTasksCanceled(object sender, EventArgs e)
		{
			LogUtils.LogOperationCanceled(Log, "Removing unconfigured default data collection tasks canceled.");
		}

		private void OnRemoveTasksError(object sender, ErrorEventArgs e)
		{
			Log.Error("Unexpected error while removing unconfigured default data collection tasks.", e.GetException());
			LogUnexpectedError(e.GetException());
		}

		/// <summary>
		/// Reloads the schedule from configuration, then checks every container that the host
		/// configuration manager knows for a due collection. Due containers get an immediate
		/// collection task. Failures are logged per container through
		/// ProcessErrorRemovingStaleTasks, so one container does not stop the loop.
		/// </summary>
		private void OnRemoveUnconfiguredDefaultDataCollectionTasks(object sender, SimpleTaskManagerRunEventArgs<BackgroundTaskManager> e)
		{
			Log.Debug("Removing unconfigured default data collection tasks.");
			var configuredContainers = _backgroundTaskManagerResourcesDataLazy.Get().SpaServiceConfigurationManager.GetItems().Select(configuration => configuration.Key.ContainerId).ToHashSet();
			LoadDefaultDataCollectionTimes();
			// The copy lets the loop run without holding the lock. It shares the parameter
			// objects, so start times changed by RefreshDefaultDataCollectionTaskStartInfo already
			// affect the stored entries, and the write-back below only touches containers that are
			// still present.
			var defaultDataCollectionParameters = _defaultDataCollectionTimesLock.ExecuteWithLock(() => new Dictionary<string, DefaultDataCollectionParameters>(_defaultDataCollectionTimes));
			foreach (var containerId in configuredContainers)
			{
				ActionHelper.ExecuteNoThrowAction(
					() =>
					{
						if (RefreshDefaultDataCollectionTaskStartInfo(containerId, defaultDataCollectionParameters))
						{
							Log.InfoFormat(CultureInfo.InvariantCulture, "Schedule a default data collection task for container '{0}' on remove unconfigured default data collection tasks", containerId);
							ScheduleDefaultDataCollectionTask(TimeSpan.Zero, containerId, CancellationToken, false);
						}
					}, exception => ProcessErrorRemovingStaleTasks(exception, containerId), typeof(OperationCanceledException));
			}

			UpdateDefaultDataCollectionStartTimes(defaultDataCollectionParameters);
			Log.Debug("Removing unconfigured default data collection tasks finished.");
		}

		/// <summary>
		/// Reads each container's report configuration from the current configuration root and
		/// merges it into the schedule dictionary.
		/// </summary>
		private void LoadDefaultDataCollectionTimes()
		{
			using (var configurationRootNode = _backgroundTaskManagerResourcesDataLazy.Get().ConfigurationRootNode)
			{
				var defaultDataCollectionTimes = Common.Core.Configurations.HostConfigurationHelper.GetManagedObjectReportConfigurations(configurationRootNode);
				UpdateDefaultDataCollectionTimes(defaultDataCollectionTimes);
			}
		}

		/// <summary>
		/// Copies each StartCollectionTime back under the lock. Containers removed from the
		/// dictionary since the copy was taken are skipped instead of being re-added.
		/// </summary>
		private void UpdateDefaultDataCollectionStartTimes(IDictionary<string, DefaultDataCollectionParameters> defaultDataCollectionParameters)
		{
			using (new AutoLock(_defaultDataCollectionTimesLock))
			{
				foreach (var pair in defaultDataCollectionParameters)
				{
					var storedDefaultDataCollectionParameters = _defaultDataCollectionTimes.TryGetValue(pair.Key);
					if (storedDefaultDataCollectionParameters == null)
					{
						continue;
					}

					storedDefaultDataCollectionParameters.StartCollectionTime = pair.Value.StartCollectionTime;
				}
			}
		}

		/// <summary>
		/// Merges configuration into the schedule under the lock. Containers no longer configured
		/// are dropped, and new containers get parameters with a first collection time computed
		/// from now and their delivery time. Existing containers always take the new recipients,
		/// but their times are recomputed only when delivery time or period changed. Otherwise the
		/// running schedule continues.
		/// </summary>
		private void UpdateDefaultDataCollectionTimes(IDictionary<string, ReportConfiguration> defaultDataCollectionTimes)
		{
			// One reference time is taken for all containers, so every container added or changed
			// in this pass is computed from the same instant.
			var utcNow = DateTime.UtcNow;
			using (new AutoLock(_defaultDataCollectionTimesLock))
			{
				_defaultDataCollectionTimes.RemoveWhere(containerId => !defaultDataCollectionTimes.ContainsKey(containerId));
				foreach (var defaultDataCollection in defaultDataCollectionTimes)
				{
					Log.TraceFormat(CultureInfo.InvariantCulture, "Setting data collection schedule for container '{0}': {1}/'{2}'.", defaultDataCollection.Key, defaultDataCollection.Value.DeliveryTime, defaultDataCollection.Value.Period);
					var storedDefaultDataCollectionParameters = _defaultDataCollectionTimes.TryGetValue(defaultDataCollection.Key);
					if (storedDefaultDataCollectionParameters == null)
					{
						var newParameters = new DefaultDataCollectionParameters(defaultDataCollection.Value, ScheduleUtils.GetFirstDataCollectionTime(utcNow, defaultDataCollection.Value.DeliveryTime));
						Log.TraceFormat(CultureInfo.InvariantCulture, "Try to add container '{0}' with parameters: '{1}'.", defaultDataCollection.Key, newParameters.StartCollectionTime);
						_defaultDataCollectionTimes.Add(defaultDataCollection.Key, newParameters);
					}
					else
					{
						storedDefaultDataCollectionParameters.ReportConfiguration.Recipients.Assign(defaultDataCollection.Value.Recipients);
						if (storedDefaultDataCollectionParameters.ReportConfiguration.DeliveryTime != defaultDataCollection.Value.DeliveryTime || storedDefaultDataCollectionParameters.ReportConfiguration.Period != defaultDataCollection.Value.Period)
						{
							var time = ScheduleUtils.GetFirstDataCollectionTime(utcNow, defaultDataCollection.Value.DeliveryTime);
							Log.TraceFormat(CultureInfo.InvariantCulture, "Setting collection for '{0}' to '{1}'.", defaultDataCollection.Key, time);
							storedDefaultDataCollectionParameters.ReportConfiguration.DeliveryTime = defaultDataCollection.Value.DeliveryTime;
							storedDefaultDataCollectionParameters.ReportConfiguration.Period = defaultDataCollection.Value.Period;
							storedDefaultDataCollectionParameters.FirstStartCollectionTime = time;
							storedDefaultDataCollectionParameters.StartCollectionTime = time;
						}
					}
				}
			}
		}

		/// <summary>
		/// Compares the next slot computed from now with the next slot after the stored start, both
		/// anchored at the first start time and stepped by the period. If the slot from now is not
		/// earlier, the stored start moves to it and true asks for a collection. If it is earlier,
		/// the stored start is already ahead and false is returned. A container absent from the
		/// dictionary also returns false.
		/// </summary>
		private static bool RefreshDefaultDataCollectionTaskStartInfo(string containerId, IDictionary<string, DefaultDataCollectionParameters> defaultDataCollectionTimes)
		{
			Log.TraceFormat(CultureInfo.InvariantCulture, "Refreshing default data collection task for container '{0}'.", containerId);

			var parameters = defaultDataCollectionTimes.TryGetValue(containerId);
			if (parameters != null)
			{
				var utcNow = DateTime.UtcNow;
				var refreshedDateTime = ScheduleUtils.GetNextDataCollectionTime(utcNow, parameters.FirstStartCollectionTime, parameters.ReportConfiguration.Period);
				var currentDateTime = ScheduleUtils.GetNextDataCollectionTime(parameters.StartCollectionTime, parameters.FirstStartCollectionTime, parameters.ReportConfiguration.Period);
				if (TimeUtils.Compare(refreshedDateTime, currentDateTime) >= 0)
				{
					Log.TraceFormat(CultureInfo.InvariantCulture, "Setting start time for {0}: {1} --> {2}.", containerId, parameters.StartCollectionTime, refreshedDateTime);
					parameters.StartCollectionTime = refreshedDateTime;
					return true;
				}
				else
				{
					Log.TraceFormat(CultureInfo.InvariantCulture, "Start time for {0} in future: {2} > {1}.", containerId, utcNow, parameters.StartCollectionTime);
				}
			}
			else
			{
				Log.TraceFormat(CultureInfo.InvariantCulture, "Container '{0}' is absent on configuration.", containerId);
			}

			return false;
		}

		/// <summary>
		/// Shared error path for per-container failures in the scan and in manual commands: it logs
		/// the exception and writes it to the container's health writer.
		/// </summary>
		private void ProcessErrorRemovingStaleTasks(Exception exception, string containerId)
		{
			Log.Error(string.Format(CultureInfo.InvariantCulture, "Unexpected error while removing the default data collection task for '{0}'.", containerId), exception);
			LogUnexpectedError(exception, containerId);
		}

		/// <summary>
		/// Periodic scan for due collections, repeated every ten seconds after the first delay.
		/// </summary>
		private void ScheduleRemoveTasksTask(TimeSpan delay)
		{
			_removeTasksManager.SchedulePeriodicTask(delay, this, GetRemoveTasksInterval, CancellationToken);
		}

		/// <summary>
		/// Periodic run with a ten-minute period, using the same scan handler as the remove-tasks
		/// manager.
		/// </summary>
		private void ScheduleLoadConfigurationTask(TimeSpan delay)
		{
			_loadConfigurationManager.SchedulePeriodicTask(delay, this, GetLoadConfigurationInterval, CancellationToken);
		}

		private static TimeSpan GetLoadConfigurationInterval()
		{
			return new TimeSpan(0, 10, 0);
		}

		private static TimeSpan GetRemoveTasksInterval()
		{
			return new TimeSpan(0, 0, 10);
		}

		/// <summary>
		/// Only commands whose node type matches the managed-object collection command are handled,
		/// and the node name is taken as the container id. The event and the scheduling are wrapped
		/// separately. A name that is not a Guid makes the Guid constructor throw inside the first
		/// wrapper, which logs it, and the collection is still scheduled with
		/// reportsParametersChanged set to true.
		/// </summary>
		private void OnCommandReceived(object sender, CommandEventArgs e)
		{
			if (e.Node == null)
			{
				return;
			}

			if (e.Node.NodeType != CommandsRoot.ManagedObjectsDataCollectionCommand.AuditSystem.Command.NodeType)
			{
				return;
			}

			var containerId = e.Node.Name;

			Log.InfoFormat(CultureInfo.InvariantCulture, "Command received to collect default data from container '{0}'.", containerId);
			ActionHelper.ExecuteNoThrowAction(() =>
			{
				ManualDefaultDataCollectionTriggered?.Invoke(this, new ContainerIdEventArgs(new Guid(containerId)));
			}, "Error triggering ManualDefaultDataCollectionTriggered for container '" + containerId + "'.", Log);
			ActionHelper.ExecuteNoThrowAction(() => ScheduleDefaultDataCollectionTask(TimeSpan.Zero, containerId, CancellationToken, true), exception => ProcessErrorRemovingStaleTasks(exception, containerId), typeof(OperationCanceledException));
		}

		/// <summary>
		/// Host-level health writer. Like the two overloads below, it builds the shared resources
		/// on first use.
		/// </summary>
		private HealthProviderProxy GetLogWriter()
		{
			return _backgroundTaskManagerResourcesDataLazy.Get().LogWriter;
		}

		/// <summary>
		/// Container-scoped health provider taken from the shared log writer factory.
		/// </summary>
		private HealthProviderProxy GetLogWriter(string containerId)
		{
			return _backgroundTaskManagerResourcesDataLazy.Get().LogWriterFactory.GetHealthProvider(containerId);
		}

		/// <summary>
		/// Item-scoped health provider taken from the shared log writer factory.
		/// </summary>
		private HealthProviderProxy GetLogWriter(HostItemKey itemKey)
		{
			return _backgroundTaskManagerResourcesDataLazy.Get().LogWriterFactory.GetHealthProvider(itemKey);
		}

		/// <summary>
		/// Fills a new resource bundle from freshly created initialization data. UpdateRootNode
		/// runs before the log writer factory exists, so the configuration root built there is
		/// handed to the factory through its initializer instead. If any step throws, Cleanup
		/// disposes what was assigned and the exception is rethrown, so the lazy wrapper receives
		/// no value.
		/// </summary>
		private BackgroundTaskManagerResourcesData CreateChangeableResources()
		{
			var initializationData = _initializationDataLazy.Create();
			var taskManagerResources = new BackgroundTaskManagerResourcesData( initializationData.UpdateConfigurationNodesLockPolicy, initializationData.ConfigurationRootNodeHolder,
				initializationData.ConfigurationRootNodeFactory, initializationData.AuditArchiveRootNodeHolder, initializationData.AuditArchiveRootNodeFactory);
			try
			{
				taskManagerResources.UpdateHostConfigurationManager(initializationData.HostConfigurationManager);
				taskManagerResources.UpdateRootNode(initializationData.RootNode);
				taskManagerResources.UpdateConfigServer(initializationData.ConfigServerFactory());
				taskManagerResources.UpdateConfigSubscriptionsMgr(initializationData.SubscriptionsManagerFactory());
				taskManagerResources.UpdateLicenseManager(initializationData.LicenseManager);
				taskManagerResources.UpdateLogDataLockPolicy(initializationData.HealthDataProviderLock);
				taskManagerResources.UpdateLogWriter(new HealthProviderProxy(initializationData.HealthProvider));
				taskManagerResources.UpdateLogWriterFactory(new ContainerLogWriterFactory(
					initializationData.HealthDataAccessor, initializationData.EventLogWriter, GetThreadingModel(), taskManagerResources.LogDataLockPolicy)
				{
					ConfigurationRootNode = taskManagerResources.ConfigurationRootNode
				});
				taskManagerResources.UpdateServicePingConfiguration(initializationData.TaskServicePingConfiguration);
				taskManagerResources.UpdateAccountsCacheNode(initializationData.AccountsCacheNode);
				taskManagerResources.UpdateDataPathResolver(initializationData.DataPathResolver);
				taskManagerResources.UpdateContainerLogEventLevelsStorage(initializationData.ContainerSitLogEventLevelProvider);
				taskManagerResources.UpdateContainerItemsSitLogEventLevelsProvider(initializationData.ContainerItemsSitLogEventLevelsProvider);
				taskManagerResources.UpdateContainerSitMailEventLevelStorage(initializationData.ContainerSitMailEventLevelStorage);
			}
			catch
			{
				Cleanup(taskManagerResources);
				throw;
			}

			return taskManagerResources;
		}

		/// <summary>
		/// Only queues the start task at zero delay; the start work itself runs in OnStart on the
		/// scheduler.
		/// </summary>
		protected override void StartTaskCore()
		{
			ScheduleStartTask(TimeSpan.Zero);
		}

		/// <summary>
		/// Stops the wrapped manager on a separate thread while this method closes the command host
		/// and removes the schedules, so no new runs start. It then waits up to the timeout for the
		/// running tasks, and gives the stop thread whatever time is left. A timeout in either wait
		/// ends in TimeoutException, but the finally block still sets the disposed flag and
		/// releases every task handle.
		/// </summary>
		protected override void StopTaskCore(TimeSpan timeout)
		{
			if (_disposed)
			{
				return;
			}

			var threadStop = new System.Threading.Thread(() => StopTaskManager(timeout));
			threadStop.Start();

			_taskServiceHost?.Close();

			_removeTasksManager.RemoveScheduledTask();
			_dataCollectionTaskManager.RemoveScheduledTask();
			_syncTaskManager.RemoveScheduledTask();
			_checkLegacyDataManager.RemoveScheduledTask();
			_startTaskManager.RemoveScheduledTask();

			bool forceStop = false;
			var currentTasksRemoveTasks = new List<ReferenceCountWrapper<Task>>();
			try
			{
				currentTasksRemoveTasks.AddRange(_removeTasksManager.GetCurrentTasks());
				currentTasksRemoveTasks.AddRange(_dataCollectionTaskManager.GetCurrentTasks());
				currentTasksRemoveTasks.AddRange(_checkLegacyDataManager.GetCurrentTasks());
				currentTasksRemoveTasks.AddRange(_startTaskManager.GetCurrentTasks());
				currentTasksRemoveTasks.AddRange(_syncTaskManager.GetCurrentTasks());

				var stopWatch = new Stopwatch();
				stopWatch.Start();
				if (!Common.Core.Tasks.TaskUtils.WaitAllTasks(timeout, Log, currentTasksRemoveTasks))
				{
					forceStop = true;
					Log.Warn("Stopped task manager did not finish processing tasks within timeout.");
				}

				stopWatch.Stop();
				
				// Remaining time for the stop thread. With a 30 s timeout and 12 s spent waiting,
				// the join gets 18 s; if waiting took 35 s, the join gets zero.
				TimeSpan newTimeout = stopWatch.Elapsed > timeout ? TimeSpan.Zero : timeout - stopWatch.Elapsed;
				Log.Info($"Trying to stop background task manager. It waits for {newTimeout:g}.");
				// Wait while thread will stop with the separate time out interval
				if (!threadStop.Join(newTimeout))
				{
					forceStop = true;
					Log.Warn("Background task manager did not stop within timeout.");
				}

				if (forceStop)
				{
					throw new TimeoutException();
				}
			}
			finally
			{
				_disposed = true;

				currentTasksRemoveTasks.ReleaseAll();
			}
		}

		/// <summary>
		/// Runs on the stop thread. An exception escaping a thread's start method is unhandled and
		/// ends the process in .NET, so any failure is only logged as a warning.
		/// </summary>
		private void StopTaskManager(TimeSpan timeout)
		{
			try
			{
				_taskManager.Stop(timeout);
			}
			catch (Exception exception)
			{
				//As we are in catch block, there's no point in rethrowing exception
				Log.Warn($"Stopped task manager did not finish processing tasks within timeout {exception}");
			}
		}

		/// <summary>
		/// Disposes every manager and the command host. The shared resources are cleaned up only if
		/// they were built, so disposing never creates them just to release them.
		/// </summary>
		public void Dispose()
		{
			_removeTasksManager.Dispose();
			_dataCollectionTaskManager.Dispose();
			_syncTaskManager.Dispose();
			_taskServiceHost?.Dispose();
			_checkLegacyDataManager.Dispose();
			_startTaskManager.Dispose();
			if (_backgroundTaskManagerResourcesDataLazy.IsValueCreated)
			{
				Cleanup(_backgroundTaskManagerResourcesDataLazy.Get());
			}
			(_taskManager as IDisposable)?.Dispose();
		}

		/// <summary>
		/// Schedules a single run of OnStart and releases the returned handle at once.
		/// </summary>
		private void ScheduleStartTask(TimeSpan delay)
		{
			Log.InfoFormat(CultureInfo.InvariantCulture, "Schedule start task ({0}).", delay);
			_startTaskManager.ScheduleTask(delay, this, CancellationToken).Release();
		}

		private static void OnTaskCanceled(object sender, EventArgs e)
		{
			LogUtils.LogOperationCanceled(Log, "Start task manager operation canceled.");
		}

		/// <summary>
		/// The counter is checked before it is incremented. Failures seen with counts 0, 1 and 2
		/// retry after 30 seconds. From the fourth failure on, the retry waits 30 minutes and the
		/// error is also written to the health writer.
		/// </summary>
		private void OnTaskError(object sender, ErrorEventArgs e)
		{
			Log.Error("Unexpected error occurred while executing the background task manager.", e.GetException());

			TimeSpan checkCollectorStatusesTimeout;
			if (_waitingForTaskServiceAttemptCount < waitingForTaskServiceMaxAttemptCount)
			{
				// If any error occurs, try to restart as soon as possible;
				checkCollectorStatusesTimeout = taskServiceSuccessfullyStartedInterval;
			}
			else
			{
				checkCollectorStatusesTimeout = taskServiceFailedToStartInterval;
				LogUnexpectedError(e.GetException());
			}
			_waitingForTaskServiceAttemptCount++;
			ScheduleStartTask(checkCollectorStatusesTimeout);
		}

		/// <summary>
		/// Runs on the start manager's scheduler. Any exception from InitializeStart surfaces as a
		/// task error and is retried by OnTaskError.
		/// </summary>
		private void OnStart(object sender, SimpleTaskManagerRunEventArgs<BackgroundTaskManager> e)
		{
			Log.Info("Starting background task manager.");

			InitializeStart();
			Log.Info("Background task manager started.");
		}

		/// <summary>
		/// Builds the resources first, so a failure there fails the start and gets retried. The
		/// host is created and subscribed once but opened on every attempt. The blocking
		/// synchronization runs next. Recurring tasks are scheduled only when their managers are
		/// empty, so a retried start does not add duplicates, and the wrapped manager starts last.
		/// </summary>
		private void InitializeStart()
		{
			_backgroundTaskManagerResourcesDataLazy.Get();
			if (_taskServiceHost == null)
			{
				_taskServiceHost = new TaskServiceHost(_backgroundTaskManagerResourcesDataLazy.Get().ConfigSubscriptionsMgr, GetLogWriter(), AuditedSystems.SpaCollectorNode.Name);
				_taskServiceHost.CommandReceived += OnCommandReceived;
			}

			_taskServiceHost.Open();

			CheckConfigurationIntegrity();

			if (_checkLegacyDataManager.IsEmpty)
			{
				ScheduleCheckLegacyData(TimeSpan.Zero);
			}

			if (_syncTaskManager.IsEmpty)
			{
				ScheduleSynchronizeTask(TimeSpan.Zero);
			}

			if (_removeTasksManager.IsEmpty)
			{
				ScheduleRemoveTasksTask(TimeSpan.Zero);
			}

			_taskManager.Start();
		}

		/// <summary>
		/// Schedules synchronization at zero delay and blocks the start task until the
		/// synchronization manager's tasks finish, the ten-minute limit passes, or cancellation is
		/// requested.
		/// </summary>
		private void CheckConfigurationIntegrity()
		{
			ScheduleSynchronizeTask(TimeSpan.Zero);
			_syncTaskManager.WaitAllTasks(GetConfigurationSyncTimeout(), CancellationToken);
		}

		/// <summary>
		/// Synchronization items report to the host-level health provider proxy and repeat at the
		/// ten-second polling interval.
		/// </summary>
		private void ScheduleSynchronizeTask(TimeSpan delay)
		{
			var parameters = new SynchronizeTaskParameters(SynchronizeTask, _healthProviderProxy, false, false);
			_syncTaskManager.SchedulePeriodicTask(delay, parameters, GetConfigurationSyncInterval, CancellationToken);
		}

		private TimeSpan GetConfigurationSyncInterval()
		{
			return dataSyncPollingInterval;
		}

		/// <summary>
		/// Synchronizes all containers.
		/// </summary>
		private void SynchronizeTask(IHealthDataProvider healthProvider, bool forceFullSync, bool fixedItemTypesChanged, Reference<bool> containerDataProcessed, CancellationToken cancellationToken)
		{
			// Rebuilds the configuration root nodes before reading them, so this pass works on a
			// node created from the current root node.
			Log.TraceFormat("Start to check a costs changes.");
			_backgroundTaskManagerResourcesDataLazy.Get().UpdateChangeableCollection();
			using (var configurationRootNode = _backgroundTaskManagerResourcesDataLazy.Get().ConfigurationRootNode)
			{ 
				var accountsCache = new ConfigServerAccountCache(_backgroundTaskManagerResourcesDataLazy.Get().AccountsCacheNode, _configSyncLockManager);
				var configManager = CreateConfigurationManager();
				var hostConfigSyncro = new HostConfigurationSynchronizer(_backgroundTaskManagerResourcesDataLazy.Get().SpaServiceConfigurationManager, configManager, accountsCache, configurationRootNode, new HostLogEventFactory(), GetLogWriter,
					_backgroundTaskManagerResourcesDataLazy.Get().DataPathResolver, _containerIdsWithTriggeredDefaultDataCollectionTask, cancellationToken);
				// Runs the synchronizer, whose added, removed, failed, upgraded, validated and
				// changed-account lists then drive provider cleanup, collector status updates and
				// new collection tasks, in that order.
				var syncTask = new SynchronizationTask(hostConfigSyncro, healthProvider, cancellationToken);
				syncTask.Execute();

				HandleRemovedManagedObjects(hostConfigSyncro);
				UpdateCollectorStatuses(hostConfigSyncro);
				ScheduleRelatedNewTasks(hostConfigSyncro);
				containerDataProcessed.Value = false;
			}

			// Runs after the configuration root is disposed, so disabled containers that are not
			// triggered get a new collection task on every synchronization pass.
			ScheduleDisabledDefaultDataCollectionTasks();
		}

		private void OnSyncTasksError(object sender, ErrorEventArgs e)
		{
			Log.Error("Unexpected error occurred while executing the configuration synchronization tasks manager.");
			LogUnexpectedError(e.GetException());
		}

		private static void OnSyncTasksCanceled(object sender, EventArgs e)
		{
			LogUtils.LogOperationCanceled(Log, "Configuration synchronization task canceled.");
		}

		/// <summary>
		/// Removes the item providers of removed items that did not fail. A container's own
		/// provider is removed only if none of its items was added, failed, upgraded or validated
		/// in the same pass. For example, if item 1 of container A was removed and item 2 was
		/// validated, item 1's provider goes and A's provider stays.
		/// </summary>
		private void HandleRemovedManagedObjects(HostConfigurationSynchronizer hostConfigurationSynchronizer)
		{
			var removedItems = hostConfigurationSynchronizer.RemovedItems
				.Except(hostConfigurationSynchronizer.FailedItems);
			foreach (var itemKey in removedItems)
			{
				ContainerLogWriterFactory.TryRemoveHealthProvider(itemKey);
			}

			var updatedOrSkippedContainers = hostConfigurationSynchronizer.AddedItems
				.Select(key => key.ContainerId)
				.Union(hostConfigurationSynchronizer.FailedItems.Select(key => key.ContainerId))
				.Union(hostConfigurationSynchronizer.UpgradedItems.Select(key => key.ContainerId))
				.Union(hostConfigurationSynchronizer.ValidatedItems.Select(key => key.ContainerId));

			foreach (var containerId in hostConfigurationSynchronizer.RemovedItems
				.Select(managedObjectParametersKey => managedObjectParametersKey.ContainerId)
				.Except(updatedOrSkippedContainers))
			{
				ContainerLogWriterFactory.TryRemoveHealthProvider(containerId);
			}

			ContainerLogWriterFactory.RefreshAllLogWriters(_containerIdsWithTriggeredDefaultDataCollectionTask);
		}

		/// <summary>
		/// Publishes status only for containers that were processed in this pass and have a
		/// collector node, then prunes status nodes for containers without one.
		/// </summary>
		private void UpdateCollectorStatuses(HostConfigurationSynchronizer hostConfigurationSynchronizer)
		{
			var containerIds = GetCollectorContainerIds();
			var processedItems = hostConfigurationSynchronizer.AllProcessedItems;
			
			foreach (var containerId in processedItems.Select(key => key.ContainerId).Distinct().Intersect(containerIds))
			{
				UpdateCollectorStatus(CreateChangeableHealthUpdateTask(), containerId, null);
			}
			ProcessCollectorStatuses(containerIds);
		}

		/// <summary>
		/// Union removes duplicate containers, so each gets one task. The flag is true when any
		/// changed-account item belongs to the container; for example, an upgraded container whose
		/// account also changed gets one task with the flag set.
		/// </summary>
		private void ScheduleRelatedNewTasks(HostConfigurationSynchronizer hostConfigurationSynchronizer)
		{
			var containerIds = hostConfigurationSynchronizer.AddedItems.Select(key => key.ContainerId)
				.Union(hostConfigurationSynchronizer.UpgradedItems.Select(key => key.ContainerId))
				.Union(hostConfigurationSynchronizer.ChangedAccountItems.Select(key => key.ContainerId));
			foreach (string containerId in containerIds)
			{
				ScheduleDefaultDataCollectionTask(TimeSpan.Zero, containerId, CancellationToken, hostConfigurationSynchronizer.ChangedAccountItems.Any(key => key.ContainerId.Equals(containerId)));
			}
		}

		/// <summary>
		/// Repeats the legacy data check every 30 seconds after the first delay.
		/// </summary>
		private void ScheduleCheckLegacyData(TimeSpan delay)
		{
			Log.InfoFormat(CultureInfo.InvariantCulture, "Schedule a default data collection task with timeout '{0}' for UpdateCollectorStatusTask.", delay);
			_checkLegacyDataManager.SchedulePeriodicTask(delay, this, () => checkLegacyDataInterval, CancellationToken);
		}

		/// <summary>
		/// Republishes the status of every container that has a collector node, then removes status
		/// nodes for all other names. A single HealthUpdateTask is reused, because
		/// UpdateCollectorStatus clears its items under the lock before each container.
		/// </summary>
		private void OnCheckLegacyData(object sender, SimpleTaskManagerRunEventArgs<BackgroundTaskManager> e)
		{
			Log.Debug("Check legacy configuration data.");

			var healthUpdateTask = CreateChangeableHealthUpdateTask();
			var containerIds = GetCollectorContainerIds();
			foreach (var containerId in containerIds)
			{
				UpdateCollectorStatus(healthUpdateTask, containerId, null);
			}

			ProcessCollectorStatuses(containerIds);
			Log.Debug("Check legacy configuration data finished.");
		}

		/// <summary>
		/// Creates an update task that writes collector statuses through the shared config server
		/// under the collector node name.
		/// </summary>
		private HealthUpdateTask CreateChangeableHealthUpdateTask()
		{
			return new HealthUpdateTask(_backgroundTaskManagerResourcesDataLazy.Get().ConfigServer, AuditedSystems.SpaCollectorNode.Name);
		}

		/// <summary>
		/// Sends exactly one container's status per execution; the lock also serializes these
		/// writes across threads.
		/// </summary>
		private void UpdateCollectorStatus(HealthUpdateTask healthUpdateTask, string containerId, DateTime? lastDataCollectionTime)
		{
			using (new AutoLock(_healthUpdateTaskLock))
			{
				healthUpdateTask.Items.Clear();
				healthUpdateTask.Items.Add(containerId, GetCollectorStatus(containerId, lastDataCollectionTime));
				healthUpdateTask.Execute();
			}
		}

		/// <summary>
		/// Removes status nodes whose names are not in the given ids. Nodes {A, B, C} with ids {A,
		/// C} lose B, an empty id list removes every node, and a missing node list removes nothing.
		/// Failures are only logged as warnings.
		/// </summary>
		private void ProcessCollectorStatuses(IEnumerable<string> containerIds)
		{
			try
			{
				using (new AutoLock(_collectorsSyncLockManager))
				{
					var statusNode = new AuditSystemStatusesNode(_backgroundTaskManagerResourcesDataLazy.Get().ConfigServer, AuditedSystems.SpaCollectorNode.Name);
					var collectorNodes = statusNode.TryGetCollectorStatusNodes();
					var staleCollectorIds = collectorNodes == null ? null
						: collectorNodes.Select(n => n.Name).Except(containerIds).ToArray();
					if (staleCollectorIds != null)
					{
						statusNode.RemoveCollectorStatusNodes(staleCollectorIds);
					}
				}
			}
			catch (Exception error)
			{
				Log.Warn(string.Format("Error on removing collector node: {0}.", error));
			}
		}

		/// <summary>
		/// Cancellation propagates. Any other failure is logged and produces an Error state, with
		/// items mapped to Error by GetItemsStatuses. A given last-collection time selects the
		/// status type that carries it; otherwise a plain status is built. Both kinds get an empty
		/// description and the current UTC time.
		/// </summary>
		private CollectorStatus GetCollectorStatus(string containerId, DateTime? lastDefaultDataCollectionTime)
		{
			string state;
			Dictionary<string, ItemState> itemStates;
			try
			{
				GetCollectorState(containerId, out state, out itemStates);
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception error)
			{
				Log.Error(string.Format(CultureInfo.InvariantCulture, "Error on update the 'Spa' collector status node of container '{0}'.", containerId), error);
				LogUnexpectedError(error, containerId);
				state = DefaultCollectorState.Error;
				itemStates = GetItemsStatuses(containerId, ItemStatus.Error);
			}

			CollectorStatus result;
			if (lastDefaultDataCollectionTime == null)
			{
				result = new CollectorStatus();
			}
			else
			{
				result = new DefaultDataCollectionCollectorStatus { LastDataCollectionTime = lastDefaultDataCollectionTime.Value };
			}

			result.State = state;
			result.Description = string.Empty;
			result.Time = DateTime.UtcNow;
			result.ItemStates.AddRange(itemStates);
			return result;
		}

		/// <summary>
		/// Reads task status and levels once, then derives both the collector state and the
		/// per-item states from the same snapshot.
		/// </summary>
		private void GetCollectorState(string containerId, out string state, out Dictionary<string, ItemState> itemStates)
		{
			GetContainerLevels(containerId, out var taskStatus, out var containerLogLevels, out var itemTaskStatus, out var itemLogLevels);

			state = GetCollectorState(taskStatus, containerLogLevels, itemTaskStatus, itemLogLevels);
			itemStates = GetItemStates(containerLogLevels, itemTaskStatus, itemLogLevels);
		}

		/// <summary>
		/// Item levels are merged from the task service and the in-memory item providers. Keys are
		/// unioned, and each key's level sets are unioned. For example, task service {item1:
		/// {Warning}} and providers {item1: {Error}, item2: {Critical}} give item1 {Warning, Error}
		/// and item2 {Critical}.
		/// </summary>
		private void GetContainerLevels(string containerId, out ServiceTaskStatus? containerTaskStatus,
			out HashSet<LogEventLevel> containerLogLevels,
			out Dictionary<HostItemKey, ServiceTaskStatus?> itemTaskStatus,
			out Dictionary<HostItemKey, HashSet<LogEventLevel>> itemLogLevels)
		{
			GetTaskServiceLevels(containerId, out var taskStatus, out var logLevels, out var itemStatuses, out var taskServiceItemLevels);
			var healthItemLevels = GetItemsLevels(containerId);

			containerTaskStatus = taskStatus;
			containerLogLevels = logLevels.ToHashSet();
			itemTaskStatus = itemStatuses;
			itemLogLevels = taskServiceItemLevels.Keys.Union(healthItemLevels.Keys)
				.ToDictionary(key => key, key => (taskServiceItemLevels.TryGetValue(key) ?? Enumerable.Empty<LogEventLevel>())
					.Union(healthItemLevels.TryGetValue(key) ?? Enumerable.Empty<LogEventLevel>())
					.ToHashSet());
		}

		/// <summary>
		/// Builds the same kind of TaskService as CreateTask but with the container's writer, and
		/// only queries it for item and container levels and task statuses.
		/// </summary>
		private void GetTaskServiceLevels(string containerId, out ServiceTaskStatus? containerTaskStatus,
			out HashSet<LogEventLevel> containerLogLevels, 
			out Dictionary<HostItemKey, ServiceTaskStatus?> itemTaskStatus, 
			out Dictionary<HostItemKey, HashSet<LogEventLevel>> itemLogLevels)
		{
			using (var configurationRootNode = _backgroundTaskManagerResourcesDataLazy.Get().ConfigurationRootNode)
			using (var commonSettingsNode = new CommonSettingsNode2(configurationRootNode.GetCommonSettingsNode(), true))
			using (var managedObjectNode = new ManagedObjectNode2(configurationRootNode.GetManagedObjectNode(containerId), true))
			using (var taskService = new Ellavan.Spa.Services.SpaServiceHost.Services.TaskService(containerId, managedObjectNode, _backgroundTaskManagerResourcesDataLazy.Get().DataPathResolver, _backgroundTaskManagerResourcesDataLazy.Get().SpaServiceConfigurationManager,
				CreateConfigurationManager(), _backgroundTaskManagerResourcesDataLazy.Get().LicenseManager,
				GetLogWriter(containerId), new ContextStorageDecorator<string, LogEventLevel>(_backgroundTaskManagerResourcesDataLazy.Get().ContainerSitMailEventLevelStorage, containerId), _backgroundTaskManagerResourcesDataLazy.Get().ContainerSitLogEventLevelProvider, _backgroundTaskManagerResourcesDataLazy.Get().ContainerItemsSitLogEventLevelsProvider, () => GetItemsLevels(containerId), GetLogWriter,
				_containerIdsWithTriggeredDefaultDataCollectionTask, _containerItemsWithDisabledDefaultDataCollectionTask, _timerTaskSchedulerCreationPolicy, GetThreadingModel(), CancellationToken,
				_backgroundTaskManagerResourcesDataLazy.Get().ServicePingConfiguration))
			{
				itemLogLevels = taskService.GetItemsLevels();
				itemTaskStatus = taskService.GetItemsTaskStatus();
				containerLogLevels = taskService.GetContainerLevels();
				containerTaskStatus = taskService.GetContainerTaskStatus();
			}
		}

		/// <summary>
		/// Matches container ids ignoring case and keeps the levels whose summary count is not
		/// zero. For example, a summary {Warning: 2, Error: 0} gives {Warning}.
		/// </summary>
		private Dictionary<HostItemKey, HashSet<LogEventLevel>> GetItemsLevels(string containerId)
		{
			return ContainerLogWriterFactory.ItemHealthProviders
				.Where(pair => pair.Key.ContainerId.Equals(containerId, StringComparison.OrdinalIgnoreCase))
				.ToDictionary(pair => pair.Key,
					pair => pair.Value.GetLogEventsSummary().Where(summary => summary.Value != 0).Select(summary => summary.Key).ToHashSet());
		}

		/// <summary>
		/// Maps each item id in the managed object parameters read from configuration to the given
		/// status. On failure it logs with the container id and returns an empty map.
		/// </summary>
		private Dictionary<string, ItemState> GetItemsStatuses(string containerId, ItemStatus status)
		{
			try
			{
				using (var configurationRootNode = _backgroundTaskManagerResourcesDataLazy.Get().ConfigurationRootNode)
				{
					return Ellavan.Spa.Services.SpaServiceHost.Configurations.HostConfigurationHelper.GetManagedObjectParameters(configurationRootNode)
						.ToDictionary(pair => pair.Key.ItemId, pair => new ItemState { State = status.ToString() });
				}
			}
			catch (Exception error)
			{
				Log.Error(string.Format("Error on get items configuration. Container id = {0}. Error = {1}.", containerId, error));
				return new Dictionary<string, ItemState>();
			}
		}

		/// <summary>
		/// Re-keys the item health providers by item key, typed as IHealthDataProvider.
		/// </summary>
		private Dictionary<HostItemKey, IHealthDataProvider> GetHealthProviders()
		{
			return ContainerLogWriterFactory.ItemHealthProviders
				.ToDictionary(pair => pair.Key, pair => (IHealthDataProvider)pair.Value);
		}

		/// <summary>
		/// Running anywhere makes the collector Running regardless of levels. Otherwise the
		/// container levels and every item's levels are combined before the state is chosen.
		/// </summary>
		private string GetCollectorState(ServiceTaskStatus? containerTaskStatus, HashSet<LogEventLevel> containerLogLevels,
			Dictionary<HostItemKey, ServiceTaskStatus?> itemTaskStatus, Dictionary<HostItemKey, HashSet<LogEventLevel>> itemLogLevels)
		{
			var taskStatus = GetSummaryTaskStatus(containerTaskStatus, itemTaskStatus.Values);
			if (taskStatus == ServiceTaskStatus.Running)
			{
				return GetCollectorStateByTaskStatus(ServiceTaskStatus.Running, new HashSet<LogEventLevel>());
			}

			var levels = new HashSet<LogEventLevel>(containerLogLevels.Union(itemLogLevels.SelectMany(pair => pair.Value)));
			return GetCollectorStateByTaskStatus(taskStatus, levels);
		}

		/// <summary>
		/// Precedence is Running, then Completed, then no status. Container null with items
		/// {Completed, Running} gives Running, and any status other than those two yields null.
		/// </summary>
		private static ServiceTaskStatus? GetSummaryTaskStatus(ServiceTaskStatus? containerTaskStatus, IEnumerable<ServiceTaskStatus?> itemTaskStatuses)
		{
			if (containerTaskStatus == ServiceTaskStatus.Running || itemTaskStatuses.Any(status => status == ServiceTaskStatus.Running))
			{
				return ServiceTaskStatus.Running;
			}

			if (containerTaskStatus == ServiceTaskStatus.Completed || itemTaskStatuses.Any(status => status == ServiceTaskStatus.Completed))
			{
				return ServiceTaskStatus.Completed;
			}

			return null;
		}

		/// <summary>
		/// A missing status and any status other than Running or Completed both use the idle rule.
		/// </summary>
		private static string GetCollectorStateByTaskStatus(ServiceTaskStatus? taskStatus, HashSet<LogEventLevel> levels)
		{
			if (!taskStatus.HasValue)
			{
				return GetIdleCollectorState(levels);
			}

			switch (taskStatus.Value)
			{
				case ServiceTaskStatus.Running:
					return GetRunningCollectorState(levels);
				case ServiceTaskStatus.Completed:
					return GetCompletedCollectorState(levels);
				default:
					return GetIdleCollectorState(levels);
			}
		}

		/// <summary>
		/// A running collector is reported as Running whatever levels were reported.
		/// </summary>
		private static string GetRunningCollectorState(HashSet<LogEventLevel> levels)
		{
			return DefaultCollectorState.Running;
		}

		/// <summary>
		/// Completed becomes Error when Error or Critical is present.
		/// </summary>
		private static string GetCompletedCollectorState(HashSet<LogEventLevel> levels)
		{
			return HasErrors(levels) ? DefaultCollectorState.Error : DefaultCollectorState.Completed;
		}

		/// <summary>
		/// Idle becomes Error when Error or Critical is present.
		/// </summary>
		private static string GetIdleCollectorState(HashSet<LogEventLevel> levels)
		{
			return HasErrors(levels) ? DefaultCollectorState.Error : DefaultCollectorState.Idle;
		}

		/// <summary>
		/// Only items with a level entry are visited, so an item with a task status but no levels
		/// gets no state. An item whose state comes back null is left out of the map.
		/// </summary>
		private static Dictionary<string, ItemState> GetItemStates(HashSet<LogEventLevel> containerLogLevels,
			Dictionary<HostItemKey, ServiceTaskStatus?> itemTaskStatus, Dictionary<HostItemKey, HashSet<LogEventLevel>> itemLogLevels)
		{
			var result = new Dictionary<string, ItemState>();
			foreach (var pair in itemLogLevels)
			{
				var state = GetItemState(itemTaskStatus.TryGetValue(pair.Key), pair.Value, containerLogLevels);
				if (string.IsNullOrEmpty(state))
				{
					continue;
				}

				result.Add(pair.Key.ItemId, new ItemState { State = state });
			}

			return result;
		}

		/// <summary>
		/// Statuses other than Running and Completed, and a missing status, fall through to the
		/// idle rule.
		/// </summary>
		private static string GetItemState(ServiceTaskStatus? taskStatus, HashSet<LogEventLevel> itemLevels, HashSet<LogEventLevel> containerLevels)
		{
			if (taskStatus.HasValue)
			{
				switch (taskStatus.Value)
				{
					case ServiceTaskStatus.Running:
						return GetRunningItemState(itemLevels, containerLevels);
					case ServiceTaskStatus.Completed:
						return GetCompletedItemState(itemLevels, containerLevels);
				}
			}

			return GetIdleItemState(itemLevels, containerLevels);
		}

		/// <summary>
		/// A running item is reported as Running whatever levels it or its container reported.
		/// </summary>
		private static string GetRunningItemState(HashSet<LogEventLevel> itemLevels, HashSet<LogEventLevel> containerLevels)
		{
			return ItemStatus.Running.ToString();
		}

		/// <summary>
		/// A completed item is Error when Error or Critical appears in its own or its container's
		/// levels.
		/// </summary>
		private static string GetCompletedItemState(HashSet<LogEventLevel> itemLevels, HashSet<LogEventLevel> containerLevels)
		{
			var status = HasErrors(itemLevels.Union(containerLevels).ToHashSet()) ? ItemStatus.Error : ItemStatus.Completed;
			return status.ToString();
		}

		/// <summary>
		/// An idle item without errors gets null and is left out of the map. Container errors still
		/// mark every idle item as Error; for example, container {Critical} with item {} gives
		/// Error.
		/// </summary>
		private static string GetIdleItemState(HashSet<LogEventLevel> itemLevels, HashSet<LogEventLevel> containerLevels)
		{
			if (!HasErrors(itemLevels.Union(containerLevels).ToHashSet()))
			{
				return null;
			}

			return ItemStatus.Error.ToString();
		}

		/// <summary>
		/// Critical counts as an error alongside Error.
		/// </summary>
		private static bool HasErrors(HashSet<LogEventLevel> levels)
		{
			return levels.Any(level => level == LogEventLevel.Error || level == LogEventLevel.Critical);
		}

		private static bool HasWarnings(HashSet<LogEventLevel> levels)
		{
			return levels.Any(level => level == LogEventLevel.Warning);
		}

		private void OnCheckLegacyDataError(object sender, ErrorEventArgs e)
		{
			Log.Error("Unexpected error while checking legacy configuration data.", e.GetException());
		}

		private static void OnCheckLegacyDataCanceled(object sender, EventArgs e)
		{
			LogUtils.LogOperationCanceled(Log, "Check legacy configuration data task canceled.");
		}

		/// <summary>
		/// Returns the names of managed object nodes that have a collector node. These are the
		/// container ids used for status publishing and pruning.
		/// </summary>
		private string[] GetCollectorContainerIds()
		{
			var containerIds = new List<string>();
			using (var configurationRootNode = _backgroundTaskManagerResourcesDataLazy.Get().ConfigurationRootNode)
			using (var managedObjectNodes = new CustomResourceWrapper<ICollection<IACNode>>(configurationRootNode.GetManagedObjectNodes(), (nodes, disposing) => Common.Utils.Dispose(nodes, false)))
			{
				foreach (var node in managedObjectNodes.Get())
				{
					using (var managedObjectNode = new ManagedObjectNode2(node, false))
					using (var collectorNode = managedObjectNode.TryGetSpaCollectorNode())
					{
						if (collectorNode != null)
						{
							containerIds.Add(node.Name);
						}
					}
				}
			}

			return containerIds.ToArray();
		}

		/// <summary>
		/// Walks the shared concurrent set and reschedules each container that passes the check
		/// below.
		/// </summary>
		private void ScheduleDisabledDefaultDataCollectionTasks()
		{
			foreach (var containerId in _containerIdsWithDisabledDefaultDataCollectionTask)
			{
				ScheduleDisabledDefaultDataCollectionTask(containerId);
			}
		}

		/// <summary>
		/// Schedules an immediate collection only for containers that are disabled and not
		/// triggered.
		/// </summary>
		private void ScheduleDisabledDefaultDataCollectionTask(string containerId)
		{
			if (_containerIdsWithDisabledDefaultDataCollectionTask.Contains(containerId) && !_containerIdsWithTriggeredDefaultDataCollectionTask.Contains(containerId))
			{
				Log.InfoFormat(CultureInfo.InvariantCulture, "Schedule a default data collection task for container '{0}'.", containerId);
				ScheduleDefaultDataCollectionTask(TimeSpan.Zero, containerId, CancellationToken, false);
			}
		}

		/// <summary>
		/// Before the resources exist, the root writer is used. Calling GetLogWriter would build
		/// them, for example while the start task has just failed to build them.
		/// </summary>
		private void LogUnexpectedError(Exception exception)
		{
			IDataSetWriter<LogEventInfo> logWriter;
			if (!_backgroundTaskManagerResourcesDataLazy.IsValueCreated)
			{
				logWriter = _rootLogWriter;
			}
			else
			{
				logWriter = GetLogWriter();
			}

			HostLogUtils.LogCommonUnexpectedError(logWriter, exception);
		}

		private void LogUnexpectedError(Exception exception, string containerId)
		{
			HostLogUtils.LogUnexpectedError(GetLogWriter(containerId), exception);
		}

		/// <summary>
		/// Releases the factory, the host-level writer, the bundle's configuration wrappers and the
		/// root node; null members are skipped.
		/// </summary>
		private static void Cleanup(BackgroundTaskManagerResourcesData resources)
		{
			resources.LogWriterFactory?.Dispose();
			resources.LogWriter?.Dispose();
			resources.Dispose();
			((IDisposable)resources.RootNode)?.Dispose();
		}

		/// <summary>
		/// Returns the immediate-start scheduler from TimerTaskScheduler.
		/// </summary>
		private static ITimerTaskScheduler CreateTimerTaskScheduler()
		{
			return TimerTaskScheduler.GetImmediateStartScheduler();
		}

		/// <summary>
		/// Creates a new configuration manager on the managed objects configuration path for each
		/// call.
		/// </summary>
		private static ConfigurationManager CreateConfigurationManager()
		{
			return new ConfigurationManager(ProductConfigurationHelper.GetManagedObjectsConfigurationPath());
		}

		private TimeSpan GetConfigurationSyncTimeout()
		{
			return configurationSyncTimeout;
		}

		#region Nested Types

		/// <summary>
		/// Holds every resource the tasks share. Setters replace references without disposing the
		/// old value. The configuration root is exposed as a thread-safe wrapper over a container
		/// whose target UpdateChangeableCollection replaces under the update lock, so readers keep
		/// the same wrapper while the node behind it changes.
		/// </summary>
		private sealed class BackgroundTaskManagerResourcesData
		{
			private IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> _hostConfigurationManager;
			private IConfigServer _configServer;
			private IConfigSubscriptionsMgr _configSubscriptionsMgr;
			private ILicenseManager _licenseManager;
			private ILockPolicy _logDataLockPolicy;
			private HealthProviderProxy _logWriter;
			private ContainerLogWriterFactory _logWriterFactory;
			private IServicePingConfiguration _servicePingConfiguration;
			private IAccountsCacheNode _accountsCacheNode;
			private IDataPathResolver _dataPathResolver;
			private IContextProvider<string, LogEventLevel> _containerLogEventLevelsStorage;
			private IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> _containerItemsSitLogEventLevelsProvider;
			private IContextStorage<string, LogEventLevel> _containerSitMailEventLevelStorage;
			private readonly ILockPolicy _updateConfigLockPolicy;
			/// <summary>
			/// Volatile because other threads read these references without taking the update lock.
			/// </summary>
			private volatile ConfigurationRootNodeContainerWrapper _configurationRootNodeContainer;
			private volatile ConfigurationRootNodeThreadSafeWrapper _configurationRootNodeThreadSafeWrapper;
			private readonly IHolder<IConfigurationRootNode> _configurationRootNodeHolder;
			private readonly IContextCreationPolicy<IConfigurationRootNode, IRootNode> _configurationRootNodeFactory;
			private readonly IHolder<IAuditArchiveRootNode> _auditArchiveRootNodeHolder;
			private readonly IContextCreationPolicy<IAuditArchiveRootNode, IRootNode> _auditArchiveRootNodeCreationPolicy;
			private IRootNode _rootNode;

			public BackgroundTaskManagerResourcesData(ILockPolicy updateConfigLockPolicy,
				IHolder<IConfigurationRootNode> configurationRootNodeHolder, IContextCreationPolicy<IConfigurationRootNode, IRootNode> configurationRootNodeCreationPolicy, IHolder<IAuditArchiveRootNode> auditArchiveRootNodeHolder, IContextCreationPolicy<IAuditArchiveRootNode, IRootNode> auditArchiveRootNodeCreationPolicy)
			{
				_updateConfigLockPolicy = updateConfigLockPolicy;
				_configurationRootNodeHolder = configurationRootNodeHolder;
				_configurationRootNodeFactory = configurationRootNodeCreationPolicy;
				_auditArchiveRootNodeHolder = auditArchiveRootNodeHolder;
				_auditArchiveRootNodeCreationPolicy = auditArchiveRootNodeCreationPolicy;

				// Both wrappers are created before any root node exists; UpdateRootNode supplies
				// the first target through UpdateChangeableCollection.
				_configurationRootNodeContainer = new ConfigurationRootNodeContainerWrapper(false);
				_configurationRootNodeThreadSafeWrapper = new ConfigurationRootNodeThreadSafeWrapper(_configurationRootNodeContainer, updateConfigLockPolicy, false);
			}

			public IRootNode RootNode => _rootNode;

			/// <summary>
			/// Rebuilds the configuration nodes only when a different root node object is given;
			/// passing the same instance again does no work.
			/// </summary>
			public void UpdateRootNode(IRootNode rootNodeObject)
			{
				if (!ReferenceEquals(_rootNode, rootNodeObject))
				{
					_rootNode = rootNodeObject;
					UpdateChangeableCollection();
				}
			}

			public IConfigurationRootNode ConfigurationRootNode => _configurationRootNodeThreadSafeWrapper;

			public IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> SpaServiceConfigurationManager => _hostConfigurationManager;

			public void UpdateHostConfigurationManager(IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager)
			{
				_hostConfigurationManager = hostConfigurationManager;
			}

			public IConfigServer ConfigServer => _configServer;

			public void UpdateConfigServer(IConfigServer configServer)
			{
				_configServer = configServer;
			}

			public IConfigSubscriptionsMgr ConfigSubscriptionsMgr => _configSubscriptionsMgr;

			public void UpdateConfigSubscriptionsMgr(IConfigSubscriptionsMgr configSubscriptionsMgr)
			{
				_configSubscriptionsMgr = configSubscriptionsMgr;
			}

			public ILicenseManager LicenseManager => _licenseManager;

			public void UpdateLicenseManager(ILicenseManager licenseManager)
			{
				_licenseManager = licenseManager;
			}

			public ILockPolicy LogDataLockPolicy => _logDataLockPolicy;

			public void UpdateLogDataLockPolicy(ILockPolicy logDataLockPolicyObject)
			{
				_logDataLockPolicy = logDataLockPolicyObject;
			}

			public HealthProviderProxy LogWriter => _logWriter;

			public void UpdateLogWriter(HealthProviderProxy logWriter)
			{
				_logWriter = logWriter;
			}

			public ContainerLogWriterFactory LogWriterFactory => _logWriterFactory;

			public void UpdateLogWriterFactory(ContainerLogWriterFactory logWriterFactory)
			{
				_logWriterFactory = logWriterFactory;
			}

			public IServicePingConfiguration ServicePingConfiguration => _servicePingConfiguration;

			public void UpdateServicePingConfiguration(IServicePingConfiguration servicePingConfiguration)
			{
				_servicePingConfiguration = servicePingConfiguration;
			}

			public IAccountsCacheNode AccountsCacheNode => _accountsCacheNode;

			public void UpdateAccountsCacheNode(IAccountsCacheNode accountsCacheNode)
			{
				_accountsCacheNode = accountsCacheNode;
			}

			public IDataPathResolver DataPathResolver => _dataPathResolver;

			public void UpdateDataPathResolver(IDataPathResolver dataPathResolver)
			{
				_dataPathResolver = dataPathResolver;
			}

			public IContextProvider<string, LogEventLevel> ContainerSitLogEventLevelProvider => _containerLogEventLevelsStorage;

			public void UpdateContainerLogEventLevelsStorage(IContextProvider<string, LogEventLevel> containerLogEventLevelsStorage)
			{
				_containerLogEventLevelsStorage = containerLogEventLevelsStorage;
			}

			public IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> ContainerItemsSitLogEventLevelsProvider => _containerItemsSitLogEventLevelsProvider;

			public void UpdateContainerItemsSitLogEventLevelsProvider(IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> containerItemsSitLogEventLevelsProvider)
			{
				_containerItemsSitLogEventLevelsProvider = containerItemsSitLogEventLevelsProvider;
			}

			public IContextStorage<string, LogEventLevel> ContainerSitMailEventLevelStorage => _containerSitMailEventLevelStorage;

			public void UpdateContainerSitMailEventLevelStorage(IContextStorage<string, LogEventLevel> containerSitMailEventLevelStorage)
			{
				_containerSitMailEventLevelStorage = containerSitMailEventLevelStorage;
			}

			/// <summary>
			/// Under the update lock, builds a new configuration root node and a new audit archive
			/// root node from the current root node and installs them. Detach is called only after
			/// the holder and container assignments succeed, so the finally block's Dispose sees a
			/// detached wrapper on success and an attached one when an assignment throws.
			/// </summary>
			public void UpdateChangeableCollection()
			{
				using (new AutoLock(_updateConfigLockPolicy))
				{
					var changeableConfigurationRootNode =
						WrappersHelper.CreateResourceWrapper(_configurationRootNodeFactory.Create(_rootNode));
					try
					{
						_configurationRootNodeHolder.Set(changeableConfigurationRootNode.Get());
						_configurationRootNodeContainer.SetTarget(changeableConfigurationRootNode.Get());
						changeableConfigurationRootNode.Detach();
						// The factory is still null during the first build in
						// CreateChangeableResources, which hands it the wrapper itself.
						if (LogWriterFactory != null)
						{
							LogWriterFactory.ConfigurationRootNode = ConfigurationRootNode;
						}
					}
					finally
					{
						changeableConfigurationRootNode?.Dispose();
					}

					var changeableAuditArchiveRootNode =
						WrappersHelper.CreateResourceWrapper(_auditArchiveRootNodeCreationPolicy.Create(_rootNode));
					try
					{
						_auditArchiveRootNodeHolder.Set(changeableAuditArchiveRootNode.Get());
						changeableAuditArchiveRootNode.Detach();
					}
					finally
					{
						changeableAuditArchiveRootNode?.Dispose();
					}
				}
			}

			/// <summary>
			/// Disposes only the two configuration wrappers; Cleanup disposes the other resources.
			/// </summary>
			public void Dispose()
			{
				_configurationRootNodeContainer?.Dispose();
				_configurationRootNodeThreadSafeWrapper?.Dispose();
			}
		}

		#endregion
	}
}
