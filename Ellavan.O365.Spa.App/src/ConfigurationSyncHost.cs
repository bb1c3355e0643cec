/*
 * Runs the background work that keeps instance configuration in sync and collects health data.
 * StartTaskCore schedules a timeout task with no delay, and that task starts three things, each
 * only if it is not already running: a delayed audit-sync loop, a periodic synchronization task
 * and a daily task monitor. Callers outside this class schedule default data collection runs
 * through ScheduleDefaultDataCollectionTask. The start and finish handlers of those runs write
 * collection events and task status to the health provider and keep the last result. Every task
 * reads its shared services from one ConfigurationContainer, which is built lazily on first use
 * and released on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Common.Logging;

using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.Instance;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.Spa.Core.Tasks;
using Ellavan.O365.Spa.DataClassification;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.ContextFactory;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config.Provider;
using Ellavan.Spa.Common.Sit.StatusStorage.StatusProvider;
using Ellavan.Spa.Common.UserAgent.Interfaces;
using IManagedObjectNode = Ellavan.O365.Spa.Core.Configurations.Nodes.IManagedObjectNode;
using Ellavan.Spa.Common.Wrappers;

internal sealed partial class ConfigurationSyncHost : BackgroundTaskManager, IHostBackgroundTaskManager<RunRecord, LogLevelFilterResult>
{
    private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Subscribers that are called with the RunRecord each time a default data collection task is
    /// scheduled. The field is changed only through the compare-and-swap loops in the Subscribe and
    /// Unsubscribe methods, never by plain assignment.
    /// </summary>
    private EventHandler<HostContextEventArgs> m_BreakInternalAuditEventHandler;
    /// <summary>
    /// Holds the result of the most recent default collection run, set by the finish handler. It is
    /// null until the first run finishes.
    /// </summary>
    private LogLevelFilterResult m_LastDefaultDataCollectionResult;
    private readonly ICreationPolicy<IApplicationServices> m_ApplicationServicesProvider;
    private readonly Action m_NotifyCollectionStartedDelegate;
    private readonly ICreationPolicy<ITimerTaskScheduler> m_TimerTaskSchedulerProvider;
    private readonly IHostLogEventFactory m_LogEventFactory;
    private readonly ICreationPolicy<IEventLogWriter> m_EventLogWriterProvider;
    private readonly IDataSetWriter<LogEventInfo> m_DefaultHealthLogDataSetWriter;
    private readonly LazyWrapper<ConfigurationContainer> m_ConfigurationContainer;
    private readonly ICreationPolicy<HealthProviderProxy> m_HealthProviderPolicy;
    private readonly SynchronizeTaskManager m_SynchronizeTaskManager;
    private readonly DefaultDataCollectionTaskManager<DateTime> m_DefaultDataCollectionTaskManager;
    private readonly IScheduledTaskManager m_ScheduledTaskManager;
    private readonly AccountCache m_AccountCache;
    private readonly NodeCache m_NodeCache;
    private DailyTaskMonitor m_DailyTaskMonitor;
    private readonly SimpleTaskManager<ConfigurationSyncHost> m_ErrorTimeoutTaskManager;
    private readonly SimpleTaskManager<ConfigurationSyncHost> m_TimeoutTaskManager;
    /// <summary>
    /// Retry delay of one minute, used after the error-timeout task fails.
    /// </summary>
    private readonly TimeSpan m_MinDefaultDataCollectionRetryInterval = new TimeSpan(0, 1, 0);
    /// <summary>
    /// Retry delay of thirty minutes, used after the timeout task fails.
    /// </summary>
    private readonly TimeSpan m_MaxDefaultDataCollectionRetryInterval = new TimeSpan(0, 30, 0);
    /// <summary>
    /// The periodic synchronization task is given thirty seconds (0 days, 0 hours, 0 minutes, 30
    /// seconds) as its wait timeout.
    /// </summary>
    private readonly TimeSpan m_DefaultDataCollectionResultWaitDefaultTimeout = new TimeSpan(0, 0, 0, 30);

    /// <summary>
    /// Only wires up collaborators and event handlers; no task is scheduled here. The configuration
    /// container and the services it reads are not created until some task first calls
    /// m_ConfigurationContainer.Get().
    /// </summary>
    public ConfigurationSyncHost(
        ICreationPolicy<IApplicationServices> applicationServicesProvider,
        Action notifyCollectionStarted,
        IDataSetWriter<LogEventInfo> defaultHealthLogDataSetWriter,
        ICreationPolicy<ITimerTaskScheduler> timerTaskSchedulerProvider,
        IHostLogEventFactory logEventFactory,
        ICreationPolicy<IEventLogWriter> eventLogWriterProvider,
        CancellationToken cancellationToken)
        : base(cancellationToken)
    {
        m_ApplicationServicesProvider = applicationServicesProvider;
        m_NotifyCollectionStartedDelegate = notifyCollectionStarted;
        m_DefaultHealthLogDataSetWriter = defaultHealthLogDataSetWriter;
        m_TimerTaskSchedulerProvider = timerTaskSchedulerProvider;
        m_LogEventFactory = logEventFactory;
        m_EventLogWriterProvider = eventLogWriterProvider;

        // The container is created once, under a monitor lock, by CreateConfigurationContainer.
        // DisposeInternal and GetDataSetWriter check IsValueCreated so that they do not trigger
        // that creation themselves.
        m_ConfigurationContainer = new LazyWrapper<ConfigurationContainer>(CreateConfigurationContainer, new MonitorResourceLock());
        // Health provider policy handed to both the synchronization task and the default
        // collection task. Each Create call goes through GetHealthProvider, so it reads the proxy
        // of the lazily built container.
        m_HealthProviderPolicy = new CreationPolicyAdapter<HealthProviderProxy>(GetHealthProvider);

        m_TimeoutTaskManager = new SimpleTaskManager<ConfigurationSyncHost>(timerTaskSchedulerProvider, GetThreadingModel(), Logger);
        m_TimeoutTaskManager.TaskExecuted += OnTimeoutTaskExecuted;
        m_TimeoutTaskManager.TaskError += OnTimeoutTaskTaskError;
        m_TimeoutTaskManager.TaskCanceled += OnTimeoutTaskCanceled;

        m_SynchronizeTaskManager = new SynchronizeTaskManager(m_TimerTaskSchedulerProvider, GetThreadingModel(), Logger);
        m_SynchronizeTaskManager.TaskCanceled += OnDataCollectionCanceled;
        m_SynchronizeTaskManager.TaskError += OnDataCollectionError;

        // The default collection manager receives the synchronization manager. It raises
        // SynchronizeTaskTimeoutReached, handled below, when a synchronization task does not
        // finish within the wait time it is given.
        m_DefaultDataCollectionTaskManager = new DefaultDataCollectionTaskManager<DateTime>(m_TimerTaskSchedulerProvider, GetThreadingModel(), m_SynchronizeTaskManager, Logger, new CasLock());
        m_DefaultDataCollectionTaskManager.TaskCanceled += OnDefaultDataCollectionTaskCanceled;
        m_DefaultDataCollectionTaskManager.TaskError += OnDefaultDataCollectionTaskError;
        m_DefaultDataCollectionTaskManager.TaskStarting += OnDefaultDataCollectionTaskStarting;
        m_DefaultDataCollectionTaskManager.TaskFinished += OnDefaultDataCollectionTaskFinish;
        m_DefaultDataCollectionTaskManager.SynchronizeTaskTimeoutReached += OnSynchronizeTaskTimeoutReached;

        m_ErrorTimeoutTaskManager = new SimpleTaskManager<ConfigurationSyncHost>(timerTaskSchedulerProvider, GetThreadingModel(), Logger);
        m_ErrorTimeoutTaskManager.TaskExecuted += OnTimeoutErrorTaskExecuted;
        m_ErrorTimeoutTaskManager.TaskError += OnErrorTimeoutTaskError;
        m_ErrorTimeoutTaskManager.TaskCanceled += OnErrorTimeoutTaskCanceled;

        // The delayed-task scheduler takes one scheduler created right now from the provider. The
        // other managers receive the provider itself.
        m_ScheduledTaskManager = new ScheduledTaskManager(m_TimerTaskSchedulerProvider.Create(), GetThreadingModel());
        m_AccountCache = new AccountCache(new MonitorResourceLock());
        m_NodeCache = new NodeCache(new MonitorResourceLock());
    }

    /// <summary>
    /// Writes the incomplete-sync event to the health provider that the event arguments carry, not
    /// to the container's proxy.
    /// </summary>
    private void OnSynchronizeTaskTimeoutReached(object sender, SynchronizeTaskTimeoutReachedEventArgs e)
    {
        Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(e.HealthProvider, m_LogEventFactory.GetIncompleteSyncTaskEvent());
    }

    /// <summary>
    /// Adds the handler without a lock. The loop combines the current delegate with the new one,
    /// then swaps the result in only if the field still holds the value it read. If another thread
    /// changed the field in between, CompareExchange returns that newer value, and the loop retries
    /// from it. Without the retry, two concurrent subscribers could overwrite each other.
    /// </summary>
    public void SubscribeToDefaultDataCollectionTaskStarting(EventHandler<HostContextEventArgs> onDefaultDataCollectionTaskStarting)
    {
        var handler = m_BreakInternalAuditEventHandler;

        while (true)
        {
            var handler1 = handler;
            var newHandler = (EventHandler<HostContextEventArgs>)Delegate.Combine(handler1, onDefaultDataCollectionTaskStarting);

            handler = System.Threading.Interlocked.CompareExchange(ref m_BreakInternalAuditEventHandler, newHandler, handler1);

            if (handler == handler1)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Mirrors the subscribe loop but uses Delegate.Remove. Removing a handler that was never added
    /// leaves the delegate unchanged, so the first swap succeeds and the method returns.
    /// </summary>
    public void UnsubscribeFromDefaultDataCollectionTaskStarting(EventHandler<HostContextEventArgs> onDefaultDataCollectionTaskStarting)
    {
        var handler = m_BreakInternalAuditEventHandler;

        while (true)
        {
            var handler1 = handler;
            var newHandler = (EventHandler<HostContextEventArgs>)Delegate.Remove(handler1, onDefaultDataCollectionTaskStarting);

            handler = System.Threading.Interlocked.CompareExchange(ref m_BreakInternalAuditEventHandler, newHandler, handler1);

            if (handler == handler1)
            {
                return;
            }
        }
    }

    public LogLevelFilterResult LastDefaultDataCollectionResult
    {
        get { return m_LastDefaultDataCollectionResult; }
    }

    /// <summary>
    /// Plain field write with no synchronization; the finish handler calls it after each run.
    /// </summary>
    public void SetLastDefaultDataCollectionResult(LogLevelFilterResult dataCollectionResult)
    {
        m_LastDefaultDataCollectionResult = dataCollectionResult;
    }

    /// <summary>
    /// Reports Running while the default collection manager has a task running. If no task is
    /// running, it reports WaitingForNextInterval once the health proxy says the daily task has
    /// completed. Otherwise it returns null, which the trace output shows as "Not working". The
    /// daily check calls m_ConfigurationContainer.Get(), so the first status query can build the
    /// container.
    /// </summary>
    public TaskStatus? GetDefaultDataCollectionTaskStatus()
    {
        Logger.Trace("Getting status");

        var result = m_DefaultDataCollectionTaskManager.IsRunning()
            ? TaskStatus.Running
            : IsDailyCollectionTaskStatisticsCompleted()
                ? TaskStatus.WaitingForNextInterval
                : (TaskStatus?)null;

        if (Logger.IsTraceEnabled)
        {
            Logger.TraceFormat(CultureInfo.InvariantCulture, "Status is [{0}]", result.HasValue ? result.ToString() : "Not working");
        }

        return result;
    }

    /// <summary>
    /// Builds a one-off CollectionJob stamped with the current UTC time and the container's health
    /// proxy, and returns its result. Any exception, including a failure to build the container, is
    /// logged and replaced by the generic all-Critical result, so callers get a result object and
    /// no exception.
    /// </summary>
    public LogLevelFilterResult GetCurrentStatus()
    {
        try
        {
            var container = this.m_ConfigurationContainer.Get();
            // GetManagedObjectNode2 returns a new node over a shallow copy on each call, so this
            // call owns it and must dispose it in the finally block below.
            IManagedObjectNode managedObjectNode = container.GetManagedObjectNode2();
            try
            {
                LogLevelFilterResult result = new CollectionJob(container.GetDataPathResolver(), container.GetManagedObject(), managedObjectNode, container.GetInstanceHosts(), container.GetHostConfigurationManager(), container.GetLicenseManager(), this.GetHealthProvider(), container.GetHealthDataContextFactory(), container.GetStatusProvider(), container.GetUserAgentProcessor(), DateTime.UtcNow, this.CancellationToken, this.m_LogEventFactory).yy();
                return result;
            }
            finally
            {
                if (managedObjectNode != null)
                    managedObjectNode.Dispose();
            }
        }
        catch (Exception ex)
        {
            Logger.Error("Error gettings status", ex);
            return GetGenericErrorHealthResult();
        }
    }

    public void Dispose()
    {
        this.DisposeInternal();
    }

    /// <summary>
    /// Builds the level set passed along with the WaitingForNextInterval status. With neither
    /// errors nor warnings it holds every LogEventLevel value. Otherwise it holds only the
    /// severities the provider did not report. Example: HasErrors false and HasWarnings true gives
    /// {Error, Critical}; HasErrors true and HasWarnings false gives {Warning}; both true gives an
    /// empty set.
    /// </summary>
    private static HashSet<LogEventLevel> GetPessimisticLogEventLevels(HealthProviderProxy healthProvider)
    {
        HashSet<LogEventLevel> hashSet = new HashSet<LogEventLevel>();
        if (!healthProvider.HasErrors && !healthProvider.HasWarnings)
            hashSet.Assign<LogEventLevel>(EnumExtensions.GetValues<LogEventLevel>());
        else
        {
            if (!healthProvider.HasErrors)
            {
                hashSet.Add(LogEventLevel.Error);
                hashSet.Add(LogEventLevel.Critical);
            }
            if (!healthProvider.HasWarnings)
                hashSet.Add(LogEventLevel.Warning);
        }
        return hashSet;
    }

    /// <summary>
    /// Chooses the completion event from the proxy's flags and the levels in the task result, both
    /// the overall ones and the per-host ones. The result is error if the proxy has errors, the
    /// result is null, or any level is Error or Critical. It is warning if the proxy has warnings
    /// or any level is Warning. Otherwise it is success. For a null result the null check
    /// short-circuits before values.Contains is reached, so the null sequence is never enumerated.
    /// </summary>
    private LogEventInfo GetDataCollectionCompleteEvent(
      LogLevelFilterResult taskResult,
      HealthProviderProxy healthProvider)
    {
        IEnumerable<LogEventLevel> logEventLevels = taskResult == null ? null : taskResult.ReportedLogLevels.Union(taskResult.GetLevelsByHost().SelectMany(add => add.Value));
        IEnumerable<LogEventLevel> values = logEventLevels;
        if (!healthProvider.HasErrors && taskResult != null && (!values.Contains<LogEventLevel>(LogEventLevel.Error) && !values.Contains<LogEventLevel>(LogEventLevel.Critical)))
        {
            if (!healthProvider.HasWarnings && !values.Contains<LogEventLevel>(LogEventLevel.Warning))
                return this.m_LogEventFactory.GetCollectionCompleteSuccessEvent();
            return this.m_LogEventFactory.GetCollectionCompleteWarningEvent();
        }
        return this.m_LogEventFactory.GetCollectionCompleteErrorEvent();
    }

    /// <summary>
    /// The timeout task is the single entry point. Its execution handler starts all the other
    /// background work.
    /// </summary>
    protected override void StartTaskCore()
    {
        this.ScheduleTimeoutTask(TimeSpan.Zero);
    }

    private HealthProviderProxy GetHealthProvider()
    {
        return m_ConfigurationContainer.Get().GetHealthProviderProxy();
    }

    /// <summary>
    /// Overload keyed by host, passed to the synchronizer as a delegate. It gets or creates a
    /// health data context for that host through the container's factory.
    /// </summary>
    private IHealthDataProvider GetHealthProvider(HostItemKey hostItemKey)
    {
        return m_ConfigurationContainer
            .Get()
            .GetHealthDataContextFactory().GetOrCreate(hostItemKey);
    }

    private bool IsDailyCollectionTaskStatisticsCompleted()
    {
        return m_ConfigurationContainer.Get().GetHealthProviderProxy().IsDailyTaskHasBeenCompleted();
    }

    /// <summary>
    /// Stops the running tasks first, with zero wait, so no task is still using a manager when that
    /// manager is disposed. The container is disposed last, and only if it was ever created, so
    /// disposal never builds it.
    /// </summary>
    private void DisposeInternal()
    {
        if (IsStarted())
            Stop(TimeSpan.Zero);

        m_DailyTaskMonitor?.Dispose();

        if (m_ScheduledTaskManager != null)
            m_ScheduledTaskManager.Dispose();

        if (m_DefaultDataCollectionTaskManager != null)
            m_DefaultDataCollectionTaskManager.Dispose();

        if (m_SynchronizeTaskManager != null)
            m_SynchronizeTaskManager.Dispose();

        if (m_ErrorTimeoutTaskManager != null)
            m_ErrorTimeoutTaskManager.Dispose();

        if (m_TimeoutTaskManager != null)
            m_TimeoutTaskManager.Dispose();

        if (m_NodeCache != null)
            m_NodeCache.Dispose();

        if (this.m_ConfigurationContainer.IsValueCreated)
            ConfigurationSyncHost.DisposeConfigurationContainer(this.m_ConfigurationContainer.Get());
    }

    /// <summary>
    /// Calls the subscribers and then queues one default collection run after the delay. Unlike
    /// ScheduleTimeoutTask, this method returns the reference-counted wrapper without releasing it,
    /// so releasing it is up to the caller.
    /// </summary>
    public ReferenceCountWrapper<Task> ScheduleDefaultDataCollectionTask(
      TimeSpan delay,
      RunRecord runRecord,
      CancellationToken token)
    {
        Logger.InfoFormat(CultureInfo.InvariantCulture, "Scheduled default data collection task [{0}], ForceAuditingSIT [{1}]", new object[2]
        {
            delay,
            runRecord.GetEnabled()
        });

        // Reading the field once through ?. means handlers added or removed concurrently do not
        // affect this call, and an empty subscriber list is skipped.
        m_BreakInternalAuditEventHandler?.Invoke(this, new HostContextEventArgs(runRecord));

        // The same policy object serves as both health provider arguments. The wait timeout is
        // read from ServiceConfiguration each time the lambda runs, not fixed here. The timestamp
        // and enabled flag are taken from the RunRecord.
        var taskParameters = new DefaultDataCollectionTaskParameters<DateTime>(
            PerformDataCollection,
            PerformSynchronizationTestsAction,
            m_HealthProviderPolicy,
            m_HealthProviderPolicy,
            () => ServiceConfiguration.DefaultSynchronizationTaskWaitTimeout,
            runRecord.GetTimestamp(),
            runRecord.GetEnabled(),
            false);

        return m_DefaultDataCollectionTaskManager.ScheduleTask(delay, taskParameters, token);
    }

    /// <summary>
    /// Collection callback run by the default collection manager. The configuration root node and
    /// the managed object node are held by using blocks for the whole job and released when it
    /// returns or throws. The warnings flag is cleared before the job runs.
    /// </summary>
    private DefaultDataCollectionTaskResult PerformDataCollection(
        IHealthDataProvider healthDataProvider,
        DateTime utcNow,
        Reference<bool> warningsReported,
        CancellationToken cancellationToken,
        bool useCachedData,
        bool isForced)
    {
        var container = this.m_ConfigurationContainer.Get();
        using (container.GetConfigurationRootNode())
        {
            using (var managedObject = container.GetManagedObjectNode2())
            {
                var collectionJob = new CollectionJob(
                    m_ConfigurationContainer.Get().GetDataPathResolver(),
                    container.GetManagedObject(),
                    managedObject,
                    container.GetInstanceHosts(),
                    container.GetHostConfigurationManager(),
                    container.GetLicenseManager(),
                    healthDataProvider,
                    m_ConfigurationContainer.Get().GetHealthDataContextFactory(),
                    container.GetStatusProvider(),
                    container.GetUserAgentProcessor(),
                    utcNow,
                    cancellationToken,
                    m_LogEventFactory);

                warningsReported.Value = false;
                return collectionJob.yx();
            }
        }
    }

    /// <summary>
    /// Runs before each default collection. It calls the collection-started delegate, writes the
    /// start event, sets the status to Running with an empty level set, and then resets the proxy.
    /// </summary>
    private void OnDefaultDataCollectionTaskStarting(object sender, DefaultDataCollectionTaskEventArgs<DateTime> e)
    {
        this.m_NotifyCollectionStartedDelegate();

        HealthProviderProxy healthProvider1 = e.HealthProvider;
        healthProvider1.AppendRecord(this.m_LogEventFactory.GetCollectionStartEvent());
        e.HealthProvider.SetDefaultDataCollectionTaskStatus(TaskStatus.Running, new HashSet<LogEventLevel>());
        e.HealthProvider.Reset();
    }

    /// <summary>
    /// Merges receiver health errors into the run's result and stores that result as the last one.
    /// It then writes the completion event, unless the result is canceled, and sets the status to
    /// WaitingForNextInterval. Both writes go through ExecuteNoThrowAction, so a failure in one is
    /// logged and the status update still runs.
    /// </summary>
    private void OnDefaultDataCollectionTaskFinish(
        object sender,
        DefaultDataCollectionTaskFinishEventArgs<DateTime> e)
    {
        LogLevelFilterResult taskResult = e.Result as LogLevelFilterResult;

        // A forced run refreshes receiver errors before writing them; other runs write only once
        // retention is over. A true return marks the result as having an Error.
        if (WriteHealthErrors(
            e.IsForced,
            this.m_ConfigurationContainer.Get().GetDcReceiverManager(),
            e.HealthProvider,
            this.m_ConfigurationContainer.Get().GetHealthDataContextFactory()))
        {
            taskResult?.ReportedLogLevels.Add(LogEventLevel.Error);
        }

        // A missing result, or one carrying Error or Critical, is replaced by the generic result,
        // which marks every configured host as Critical. Example: a result with levels {Warning,
        // Error} becomes {Critical}, with one Critical entry per managed-object host.
        if (taskResult == null || taskResult.ReportedLogLevels.Contains(LogEventLevel.Error) || taskResult.ReportedLogLevels.Contains(LogEventLevel.Critical))
            taskResult = this.GetGenericErrorHealthResult();

        HealthProviderProxy healthProvider = e.HealthProvider;

        this.SetLastDefaultDataCollectionResult(taskResult);

        if (taskResult == null || !taskResult.IsCanceled)
        {
            ActionHelper.ExecuteNoThrowAction(
                () => healthProvider.AppendRecord(this.GetDataCollectionCompleteEvent(taskResult, healthProvider)),
                "An unexpected error occurred while setting statistics result",
                Logger);
        }

        ActionHelper.ExecuteNoThrowAction(
            () => healthProvider.SetDefaultDataCollectionTaskStatus(TaskStatus.WaitingForNextInterval, ConfigurationSyncHost.GetPessimisticLogEventLevels(healthProvider)),
            "Error while sending health statistics",
            Logger);
    }

    private void OnDefaultDataCollectionTaskError(object sender, ErrorEventArgs by)
    {
        const string errorMessage = "An error occurred when running default data collection task";

        Logger.Error(errorMessage);
        this.ProcessUnexpectedError(by.GetException());
    }

    private static void OnDefaultDataCollectionTaskCanceled(object sender, EventArgs by)
    {
        const string message = "Manual cancellation of default data collection task";

        Ellavan.Spa.Common.Core.Logging.LogUtils.LogOperationCanceled(Logger, message);
    }

    /// <summary>
    /// Builds a fallback result with Critical at the top level and a Critical entry for each
    /// configured host. If reading the configuration fails, the per-host map is empty, but the
    /// top-level Critical still marks the run as failed.
    /// </summary>
    private LogLevelFilterResult GetGenericErrorHealthResult()
    {
        var result = new LogLevelFilterResult(false);
        result.ReportedLogLevels.Add(LogEventLevel.Critical);

        var dictionary = result.GetLevelsByHost();
        var taskResultCollection = GenerateTaskResultCollection();

        dictionary.AddRange(taskResultCollection);
        return result;
    }

    /// <summary>
    /// Maps every host key found under the managed object's name to a set holding only Critical.
    /// Example: with two configured hosts the dictionary has two entries, each {Critical}. Any
    /// exception is logged and yields an empty dictionary, so GetGenericErrorHealthResult keeps
    /// working even when the configuration cannot be read.
    /// </summary>
    private Dictionary<HostItemKey, HashSet<LogEventLevel>> GenerateTaskResultCollection()
    {
        try
        {
            ConfigurationContainer container = this.m_ConfigurationContainer.Get();
            using (IConfigurationRootNode configuration = container.GetConfigurationRootNode())
            {
                IDictionary<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> managedObjects =
                    Ellavan.O365.Spa.Core.Configurations.HostConfigurationHelper.GetManagedObjectParameters(configuration, container.GetManagedObject().Name);

                Dictionary<HostItemKey, HashSet<LogEventLevel>> taskResult = managedObjects
                    .ToDictionary(pair => pair.Key, _ => new HashSet<LogEventLevel>
                    {
                        LogEventLevel.Critical
                    });

                return taskResult;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(string.Format("Got unexpected exception while getting configuration. {0}", ex));
            return new Dictionary<HostItemKey, HashSet<LogEventLevel>>();
        }
    }

    /// <summary>
    /// The scheduled reference is released at once because nothing here waits on the timeout task;
    /// its outcome arrives through the manager's events.
    /// </summary>
    private void ScheduleTimeoutTask(TimeSpan interval)
    {
        Logger.InfoFormat(CultureInfo.InvariantCulture, "Scheduled timeout task [{0}]", interval);

        m_TimeoutTaskManager.ScheduleTask(interval, this, CancellationToken).Release();
    }

    /// <summary>
    /// Each component starts only if it is not already running, so repeated timeout runs, such as
    /// retries after an error, do not start a second copy. The order is the audit-sync loop, then
    /// the synchronization task, then the daily monitor.
    /// </summary>
    private void StartBackgroundTaskManagers()
    {
        if (m_ScheduledTaskManager.IsEmpty)
        {
            ScheduleDelayedTaskManager();
        }
        if (m_SynchronizeTaskManager.IsEmpty)
        {
            StartSynchronizeTaskManager(TimeSpan.Zero);
        }
        if (m_DailyTaskMonitor == null)
        {
            StartTimerManager();
        }
    }

    private static void OnTimeoutTaskCanceled(object sender, EventArgs by)
    {
        const string message = "Manual cancellation of default data collection task";

        Ellavan.Spa.Common.Core.Logging.LogUtils.LogOperationCanceled(Logger, message);
    }

    /// <summary>
    /// After logging the error, the method reschedules itself with the thirty-minute delay. The
    /// background components that had not yet started are tried again then.
    /// </summary>
    private void OnTimeoutTaskTaskError(object sender, ErrorEventArgs by)
    {
        const string errorMessage = "An error occurred when running timeout task";

        Logger.Error(errorMessage, by.GetException());
        this.ProcessUnexpectedError(by.GetException());
        ScheduleTimeoutTask(GetMaxDefaultDataCollectionRetryInterval());
    }

    private void OnTimeoutTaskExecuted(object sender, SimpleTaskManagerRunEventArgs<ConfigurationSyncHost> e)
    {
        Logger.Info("Timeout task start");

        StartBackgroundTaskManagers();

        Logger.Info("Timeout task [End]");
    }

    /// <summary>
    /// Runs when ScheduleErrorTimeoutTask fires, for example through the callback given to the
    /// classifier's receiver, which schedules it with no delay.
    /// </summary>
    private void OnTimeoutErrorTaskExecuted(object sender, SimpleTaskManagerRunEventArgs<ConfigurationSyncHost> e)
    {
        Logger.Info("Error timeout task [Start]");

        CollectDataClassificationStatistics();

        Logger.Info("Error timeout task [End]");
    }

    /// <summary>
    /// A failed statistics run is retried after the one-minute delay.
    /// </summary>
    private void OnErrorTimeoutTaskError(object sender, ErrorEventArgs by)
    {
        const string errorMessage = "An error occurred when running timeout task";

        Logger.Error(errorMessage, by.GetException());
        this.ProcessUnexpectedError(by.GetException());
        ScheduleErrorTimeoutTask(GetMinDefaultDataCollectionRetryInterval());
    }

    private void ScheduleErrorTimeoutTask(TimeSpan interval)
    {
        Logger.InfoFormat(CultureInfo.InvariantCulture, "Scheduled error timeout task [{0}]", interval);

        m_ErrorTimeoutTaskManager.ScheduleTask(interval, this, CancellationToken).Release();
    }

    private static void OnErrorTimeoutTaskCanceled(object sender, EventArgs by)
    {
        const string message = "Manual cancellation of error timeout task";

        Ellavan.Spa.Common.Core.Logging.LogUtils.LogOperationCanceled(Logger, message);
    }

    /// <summary>
    /// Collects Data Classification statistics only when the receiver manager returns an enabled
    /// receiver. An Hrx failure is logged as a warning and the end message still follows. Any other
    /// exception is logged and written to the health log, and nothing is thrown to the task
    /// manager.
    /// </summary>
    private void CollectDataClassificationStatistics()
    {
        try
        {
            DcReceiverManager dcReceiverManager = this.m_ConfigurationContainer.Get().GetDcReceiverManager();
            var dcReceiver = dcReceiverManager.GetDcReceiverIfEnabled(null);

            if (dcReceiver == null)
            {
                Logger.Info("Data Classification is disbaled, collecting statistics has been cancelled");
                return;
            }

            var runner = new DcReceiverRunner(dcReceiver, dcReceiverManager.DcReceiverLockPolicy);

            Logger.Info("Data Classification statistics collecting [Start]");

            try
            {
                runner.Run();
            }
            catch (Hrx hrx)
            {
                Logger.Warn("Data Classification statistics have not been collected. Attempting to retrive db configuration...", hrx);
            }

            Logger.Info("Data Classification statistics collecting [End]");
        }
        catch (Exception ex)
        {
            Logger.Error("An error occurred when collecting Data Classification statistics", ex);
            this.ProcessUnexpectedError(ex);
        }
    }

    private void ScheduleDelayedTaskManager()
    {
        Logger.Info("Delayed task starting");

        // Run delayed task immediately
        m_ScheduledTaskManager.StartTime = TimeSpan.Zero;

        // The Task carries the host's cancellation token, which is the same token that stops the
        // loop in RunDelayedTask.
        m_ScheduledTaskManager.ScheduleTask(new Task(RunDelayedTask, CancellationToken)).Release();
    }

    /// <summary>
    /// Runs the audit sync job until the host's token is cancelled. An Hrx failure ends only the
    /// current iteration, and the loop goes on. Any other exception ends the loop and is written to
    /// the health log as unexpected. The loop itself adds no delay between iterations.
    /// </summary>
    private void RunDelayedTask()
    {
        try
        {
            Logger.Info("Scheduled task start");

            ConfigurationContainer container = m_ConfigurationContainer.Get();
            var auditSyncJob = new AuditSyncJob(container.GetManagedObject().Name, container.GetConfigServer(), CancellationToken);
            auditSyncJob.SetInterval(CollectorStatusBuilder.DefaultTimeout);

            while (!CancellationToken.IsCancellationRequested)
            {
                try
                {
                    auditSyncJob.RunIteration();
                }
                catch (Hrx hrx)
                {
                    Logger.Warn("Scheduled task iteration has failed", hrx);
                }
            }

            Logger.Info("Delayed task canceled");
        }
        catch (Exception ex)
        {
            Logger.Error("Exception occurred while checking scheduled object", ex);

            this.ProcessUnexpectedError(ex);
        }
    }

    /// <summary>
    /// The monitor is given this host and the container's health proxy. It is stored in the field
    /// before Start, and that field is the null check StartBackgroundTaskManagers uses to decide
    /// whether to start it.
    /// </summary>
    private void StartTimerManager()
    {
        ConfigurationContainer container = m_ConfigurationContainer.Get();
        var dailyTaskMonitor = new DailyTaskMonitor(container.GetManagedObject().Name, container.GetConfigServer(), container.GetSubscriptionsManager(), this, container.GetHealthProviderProxy(),
            m_TimerTaskSchedulerProvider);
        dailyTaskMonitor.SetStarted(true);
        m_DailyTaskMonitor = dailyTaskMonitor;
        m_DailyTaskMonitor.Start();

        Logger.Info("Starting timer manager [Finished]");
    }

    /// <summary>
    /// Schedules the synchronization callback as a periodic task, with the thirty-second wait
    /// timeout supplied through a lambda.
    /// </summary>
    private void StartSynchronizeTaskManager(TimeSpan delay)
    {
        var taskParameters = new SynchronizeTaskParameters(PerformSynchronizationTestsAction, m_HealthProviderPolicy, false, false);

        m_SynchronizeTaskManager.SchedulePeriodicTask(delay, taskParameters, () => GetDefaultDataCollectionResultWaitDefaultTimeout(), CancellationToken);
    }

    /// <summary>
    /// Synchronization callback used by both the periodic task and default collection runs. The
    /// collection-started delegate is called only when no default collection is running, because
    /// that run's starting handler has already called it. It reloads the configuration nodes,
    /// updates the classification receiver, runs the instance synchronizer, and then drops health
    /// contexts for hosts the synchronizer no longer reports.
    /// </summary>
    private void PerformSynchronizationTestsAction(
        IHealthDataProvider healthDataProvider,
        bool isForced,
        bool useCachedData,
        Reference<bool> warningsReported,
        CancellationToken cancellationToken)
    {
        if (!m_DefaultDataCollectionTaskManager.IsRunning())
            m_NotifyCollectionStartedDelegate();

        ConfigurationContainer container = m_ConfigurationContainer.Get();
        // The nodes are re-read on every call, so the ExecuteConfiguration call and the
        // synchronizer see the configuration as it is now and not as it was when the container was
        // built.
        container.InitializeNodes();
        ConfigurationManager configurationManager = GetManagedObjectsConfigurationManager();

        using (IConfigurationRootNode configuration = container.GetConfigurationRootNode())
        {
            ExecuteConfiguration(configuration);

            var synchronizer = new InstanceConfigurationSynchronizer(
                container.GetHostConfigurationManager(),
                configurationManager,
                m_AccountCache,
                m_NodeCache,
                container.GetLockPolicy(),
                container.GetInstanceHosts(),
                configuration,
                container.GetManagedObject().Name,
                m_LogEventFactory,
                m_ConfigurationContainer.Get().GetDataPathResolver(),
                container.GetUserAgentProcessor(),
                CreationPolicyFactory.Create<IAuditRecordClassifier>(GetDcAuditRecordClassifier),
                container.GetDcReceiverManager(),
                GetHealthProvider,
                healthProvider => WriteHealthErrors(
                    false,
                    m_ConfigurationContainer.Get().GetDcReceiverManager(),
                    healthProvider,
                    m_ConfigurationContainer.Get().GetHealthDataContextFactory()),
                m_EventLogWriterProvider,
                cancellationToken);

            var synchronizationTask = new ConfigurationSyncTask(synchronizer, healthDataProvider);
            // The warnings flag is cleared before the run and not changed afterwards within this
            // method.
            warningsReported.Value = false;
            synchronizationTask.RunSynchronization();
            // The cleanup runs only after RunSynchronization returns. If the run throws, the
            // existing health contexts stay as they are.
            RemovePreviousStorageProvidersFromHealthLog(synchronizer);
        }
    }

    /// <summary>
    /// Looks up managed objects under the receiver manager's id. When there is at least one, the
    /// receiver's configuration is updated from the DDC node and the collector node, and every node
    /// is disposed right after the update. A null or empty map stops the receiver instead.
    /// </summary>
    private void ExecuteConfiguration(IConfigurationRootNode configuration)
    {
        var container = this.m_ConfigurationContainer.Get();
        var dcReceiverManager = container.GetDcReceiverManager();
        IDictionary<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> managedObjects = Ellavan.O365.Spa.Core.Configurations.HostConfigurationHelper.GetManagedObjectParameters(configuration, dcReceiverManager.ManagedObjectId);

        if (managedObjects != null && managedObjects.Keys.Any())
        {
            using (var rootNode = container.GetRootNode().GetDdcNode())
            {
                using (var parentNode = container.GetManagedObjectNode2())
                {
                    using (var child = parentNode.GetSpaOnlineCollectorNode(false))
                    {
                        dcReceiverManager.UpdateConfiguration(rootNode, child);
                    }
                }
            }
        }
        else
        {
            dcReceiverManager.Stop();
            Logger.Info("DataClassification is not configured. Reciever is stopped");
        }
    }

    /// <summary>
    /// The receiver is fetched with a callback that schedules the error-timeout task with no delay,
    /// which leads to a statistics collection run. The classifier-enabled flag is passed as a
    /// provider function, so it is read when needed and not captured once here.
    /// </summary>
    private IAuditRecordClassifier GetDcAuditRecordClassifier()
    {
        var dcReceiverManager = this.m_ConfigurationContainer.Get().GetDcReceiverManager();
        return new AuditRecordClassifier(
            dcReceiverManager.GetDcReceiverIfEnabled(() => ScheduleErrorTimeoutTask(TimeSpan.Zero)),
            new ProviderFunction<bool>(dcReceiverManager.IsClassifierEnabled),
            dcReceiverManager.GetConfiguration().ClassifierConfiguration,
            dcReceiverManager.DcReceiverLockPolicy,
            CancellationToken);
    }

    /// <summary>
    /// The return value reports whether errors were written. The finish handler uses it to add
    /// Error to the run's result.
    /// </summary>
    private static bool WriteHealthErrors(bool isForced, DcReceiverManager dcReceiverManager, IHealthDataProvider healthDataProvider, IContextFactory<IHealthDataProvider, HostItemKey> healthProviderFactory)
    {
        var dcReceiverHealthDataManager = new DcReceiverHealthDataManager(dcReceiverManager, healthDataProvider, healthProviderFactory);

        var result = isForced
            ? dcReceiverHealthDataManager.RefreshAndWriteErrorsToHealthLog()
            : dcReceiverHealthDataManager.WriteErrorsIfRetentionOver();

        return result;
    }

    /// <summary>
    /// Deletes every health context whose host key is in none of the synchronizer's added, failed,
    /// upgraded or validated sets. Example: contexts exist for A, B and C, and the synchronizer
    /// touched A and C, so B is deleted. The keys are copied into a list first, so deleting from
    /// the factory does not change the sequence being enumerated.
    /// </summary>
    private void RemovePreviousStorageProvidersFromHealthLog(InstanceConfigurationSynchronizer synchronizer)
    {
        var healthKeyExisting = this.m_ConfigurationContainer.Get().GetHealthDataContextFactory().GetExisting().Keys.ToList();
        var wizardKeys = synchronizer.AddedItems
            .Union(synchronizer.FailedItems)
            .Union(synchronizer.UpgradedItems)
            .Union(synchronizer.ValidatedItems);

        foreach (var wizardKey in healthKeyExisting.Except(wizardKeys))
        {
            this.m_ConfigurationContainer.Get().GetHealthDataContextFactory().Delete(wizardKey);
        }
    }

    private void OnDataCollectionError(object sender, ErrorEventArgs by)
    {
        Logger.Error("Unexpected error. See service_debug.log and service_error.log for details");

        this.ProcessUnexpectedError(by.GetException());
    }

    private static void OnDataCollectionCanceled(object sender, EventArgs by)
    {
        const string message = "Data collection task was cancelled";

        Ellavan.Spa.Common.Core.Logging.LogUtils.LogOperationCanceled(Logger, message);
    }

    /// <summary>
    /// A new manager is created from the product's managed-objects configuration path on each
    /// synchronization.
    /// </summary>
    private static ConfigurationManager GetManagedObjectsConfigurationManager()
    {
        ConfigurationManager managedObjectsConfigurationManager = new ConfigurationManager(ProductConfigurationHelper.GetManagedObjectsConfigurationPath(Ellavan.O365.Spa.Core.ProductInfo.Get()));

        return managedObjectsConfigurationManager;
    }

    /// <summary>
    /// Writes the exception to the health log through GetDataSetWriter.
    /// </summary>
    private void ProcessUnexpectedError(Exception exception)
    {
        HostLogUtils.LogUnexpectedError(this.GetDataSetWriter(), exception, false);
    }

    /// <summary>
    /// Uses the default writer until the container exists, so logging an error, including one
    /// raised while building the container, never triggers that construction.
    /// </summary>
    private IDataSetWriter<LogEventInfo> GetDataSetWriter()
    {
        // do not create manager
        return !this.m_ConfigurationContainer.IsValueCreated
            ? this.m_DefaultHealthLogDataSetWriter
            : this.m_ConfigurationContainer.Get().GetHealthProviderProxy();
    }

    /// <summary>
    /// Fills the container from the application services in a fixed order and ends with
    /// InitializeNodes, which needs the root node policy, the archive policy and the managed object
    /// set before it runs. If any step throws, the partly filled container is disposed and the
    /// exception is rethrown.
    /// </summary>
    private ConfigurationContainer CreateConfigurationContainer()
    {
        IApplicationServices services = m_ApplicationServicesProvider.Create();
        var container = new ConfigurationContainer(services.GetLockPolicy(), services.GetConfigurationNodesHolder());

        try
        {
            container.SetRootNodePolicy(services.GetConfigurationRootPolicy());
            container.SetArchiveRootNodePolicy(services.GetAuditArchivePolicy());
            container.SetRootNode(services.GetRootNode2());
            container.SetConfigServer(services.GetConfigServerFactory().Invoke());
            container.SetSubscriptionsManager(services.GetSubscriptionsManagerFactory().Invoke());
            container.SetHostConfigurationManager(services.GetHostConfigurationManager());
            container.SetInstanceHosts(new ConcurrentDictionary<HostItemKey, IInstanceHost>());
            container.SetManagedObject(services.GetManagedObject());
            container.SetLicenseManager(services.GetLicenseManager());
            container.SetSecondaryLicenseManager(services.GetBackupLicenseManager());
            // The proxy wraps the services' health data provider with a fixed set of event ids to
            // exclude.
            container.SetHealthProviderProxy(new HealthProviderProxy(services.GetHealthDataProvider())
            {
                CustomExcludeEvents = new HashSet<int>
                {
                    2013,
                    2012
                }
            });
            container.SetHealthDataContextFactory(services.GetHealthContextFactory());
            container.SetDataPathResolver(services.GetDataPathResolver());
            container.SetStatusProvider(services.GetStatusProvider());
            container.SetUserAgentProcessor(services.GetUserAgentProcessor());
            container.SetDcReceiverManager(services.GetDcReceiverManager());
            container.SetLockPolicy(services.GetSecondaryLockPolicy());
            container.InitializeNodes();

            return container;
        }
        catch
        {
            DisposeConfigurationContainer(container);

            throw;
        }
    }

    /// <summary>
    /// Disposes the receiver manager, the health proxy, the node wrappers and the root node. The
    /// null checks let it run on a container whose creation failed part way.
    /// </summary>
    private static void DisposeConfigurationContainer(ConfigurationContainer container)
    {
        DcReceiverManager dcReceiverManager = container.GetDcReceiverManager();
        if (dcReceiverManager != null)
            dcReceiverManager.Dispose();

        HealthProviderProxy healthProvider = container.GetHealthProviderProxy();
        if (healthProvider != null)
            healthProvider.Dispose();

        container.ReleaseResources();
        container.GetRootNode()?.Dispose();
    }

    private TimeSpan GetMinDefaultDataCollectionRetryInterval()
    {
        return m_MinDefaultDataCollectionRetryInterval;
    }

    private TimeSpan GetMaxDefaultDataCollectionRetryInterval()
    {
        return m_MaxDefaultDataCollectionRetryInterval;
    }

    private TimeSpan GetDefaultDataCollectionResultWaitDefaultTimeout()
    {
        return m_DefaultDataCollectionResultWaitDefaultTimeout;
    }

    /// <summary>
    /// Holds the services that every task reads, filled once through the setters in
    /// CreateConfigurationContainer. It also owns the configuration root node and managed object
    /// node, which InitializeNodes replaces under m_LockPolicy. The root node is reached through
    /// one thread-aware wrapper whose target is switched on each reload.
    /// </summary>
    private sealed class ConfigurationContainer
    {
        private ICreationPolicy<IConfigurationRootNode> m_ConfigurationRootNodeContainerProvider;
        private ICreationPolicy<IAuditArchiveRootNode> m_AuditArchiveRootNodeProvider;
        private IRootNode m_RootNode;
        private IConfigServer m_ConfigServer;
        private IConfigSubscriptionsMgr m_ConfigSubscriptionsManager;
        private IHostConfigurationManager<HostItemKey, InstanceConfiguration> m_InstanceConfigurationManager;
        private ConcurrentDictionary<HostItemKey, IInstanceHost> m_NativeEngineHostCollection;
        private IManagedObject m_ManagedObject;
        private ILicenseManager m_SpaLicenseManager;
        private ILicenseManager m_GoldEmailLicenseManager;
        private HealthProviderProxy m_HealthProvider;
        private IContextFactory<IHealthDataProvider, HostItemKey> m_HealthProviderFactory;
        private IDataPathResolver m_DataPathResolver;
        private IStatusProvider m_StatusProvider;
        private IUserAgentProcessor<string> m_UserAgentProcessor;
        private DcReceiverManager m_ReceiverProvider;
        private ILockPolicy m_ReceiverProviderLockPolicy;

        /// <summary>
        /// Replaced by InitializeNodes and copied by GetManagedObjectNode2, both under
        /// m_LockPolicy. The volatile field lets readers see the latest reference.
        /// </summary>
        private volatile IACNode m_ManagedObjectWrapper;
        private volatile ConfigurationRootNodeContainerWrapper m_ConfigurationRootNodeContainer;
        private volatile ConfigurationRootNodeThreadSafeWrapper m_ConfigurationRootNodeThreadSafeWrapper;

        private readonly ILockPolicy m_LockPolicy;
        private readonly IConfigurationNodesHolder m_ConfigurationNodesContainer;

        /// <summary>
        /// The root node wrappers exist from construction but have no target until InitializeNodes
        /// runs.
        /// </summary>
        public ConfigurationContainer(ILockPolicy lockPolicy, IConfigurationNodesHolder configurationNodesContainer)
        {
            this.m_LockPolicy = lockPolicy;
            this.m_ConfigurationNodesContainer = configurationNodesContainer;

            this.m_ConfigurationRootNodeContainer = new ConfigurationRootNodeContainerWrapper(false);
            this.m_ConfigurationRootNodeThreadSafeWrapper = new ConfigurationRootNodeThreadSafeWrapper(this.m_ConfigurationRootNodeContainer, lockPolicy, false);
        }

        private ICreationPolicy<IConfigurationRootNode> GetConfigurationRootNodeContainerProvider()
        {
            return this.m_ConfigurationRootNodeContainerProvider;
        }

        public void SetRootNodePolicy(ICreationPolicy<IConfigurationRootNode> value)
        {
            this.m_ConfigurationRootNodeContainerProvider = value;
        }

        private ICreationPolicy<IAuditArchiveRootNode> GetAuditArchiveRootNodeProvider()
        {
            return this.m_AuditArchiveRootNodeProvider;
        }

        public void SetArchiveRootNodePolicy(ICreationPolicy<IAuditArchiveRootNode> value)
        {
            this.m_AuditArchiveRootNodeProvider = value;
        }

        public IRootNode GetRootNode()
        {
            return this.m_RootNode;
        }

        public void SetRootNode(IRootNode value)
        {
            this.m_RootNode = value;
        }

        /// <summary>
        /// Returns the same wrapper object on every call; its target changes whenever
        /// InitializeNodes reloads the nodes.
        /// </summary>
        public IConfigurationRootNode GetConfigurationRootNode()
        {
            return this.m_ConfigurationRootNodeThreadSafeWrapper;
        }

        /// <summary>
        /// Copies the managed object wrapper under the same lock InitializeNodes uses, so a copy is
        /// never taken while the wrapper is being swapped. The returned node belongs to the caller.
        /// </summary>
        public IManagedObjectNode GetManagedObjectNode2()
        {
            using (var holder = new AutoLock(this.m_LockPolicy))
            {
                return new ManagedObjectNode2(this.m_ManagedObjectWrapper.ShallowCopy(), true);
            }
        }

        public IConfigServer GetConfigServer()
        {
            return this.m_ConfigServer;
        }

        public void SetConfigServer(IConfigServer value)
        {
            this.m_ConfigServer = value;
        }

        public IConfigSubscriptionsMgr GetSubscriptionsManager()
        {
            return this.m_ConfigSubscriptionsManager;
        }

        public void SetSubscriptionsManager(IConfigSubscriptionsMgr value)
        {
            this.m_ConfigSubscriptionsManager = value;
        }

        public IHostConfigurationManager<HostItemKey, InstanceConfiguration> GetHostConfigurationManager()
        {
            return this.m_InstanceConfigurationManager;
        }

        public void SetHostConfigurationManager(IHostConfigurationManager<HostItemKey, InstanceConfiguration> value)
        {
            this.m_InstanceConfigurationManager = value;
        }

        public ConcurrentDictionary<HostItemKey, IInstanceHost> GetInstanceHosts()
        {
            return this.m_NativeEngineHostCollection;
        }

        public void SetInstanceHosts(ConcurrentDictionary<HostItemKey, IInstanceHost> value)
        {
            this.m_NativeEngineHostCollection = value;
        }

        public IManagedObject GetManagedObject()
        {
            return this.m_ManagedObject;
        }

        public void SetManagedObject(IManagedObject value)
        {
            this.m_ManagedObject = value;
        }

        public ILicenseManager GetLicenseManager()
        {
            return this.m_SpaLicenseManager;
        }

        public void SetLicenseManager(ILicenseManager value)
        {
            this.m_SpaLicenseManager = value;
        }

        public ILicenseManager GetSecondaryLicenseManager()
        {
            return this.m_GoldEmailLicenseManager;
        }

        public void SetSecondaryLicenseManager(ILicenseManager value)
        {
            this.m_GoldEmailLicenseManager = value;
        }

        public HealthProviderProxy GetHealthProviderProxy()
        {
            return this.m_HealthProvider;
        }

        public void SetHealthProviderProxy(HealthProviderProxy value)
        {
            this.m_HealthProvider = value;
        }

        public IContextFactory<IHealthDataProvider, HostItemKey> GetHealthDataContextFactory()
        {
            return this.m_HealthProviderFactory;
        }

        public void SetHealthDataContextFactory(IContextFactory<IHealthDataProvider, HostItemKey> value)
        {
            this.m_HealthProviderFactory = value;
        }

        public IDataPathResolver GetDataPathResolver()
        {
            return this.m_DataPathResolver;
        }

        public void SetDataPathResolver(IDataPathResolver value)
        {
            this.m_DataPathResolver = value;
        }

        public IStatusProvider GetStatusProvider()
        {
            return this.m_StatusProvider;
        }

        public void SetStatusProvider(IStatusProvider value)
        {
            this.m_StatusProvider = value;
        }

        public IUserAgentProcessor<string> GetUserAgentProcessor()
        {
            return this.m_UserAgentProcessor;
        }

        public void SetUserAgentProcessor(IUserAgentProcessor<string> value)
        {
            this.m_UserAgentProcessor = value;
        }

        public DcReceiverManager GetDcReceiverManager()
        {
            return this.m_ReceiverProvider;
        }

        public void SetDcReceiverManager(DcReceiverManager value)
        {
            this.m_ReceiverProvider = value;
        }

        /// <summary>
        /// Returns the policy given to SetLockPolicy, which is the services' secondary lock policy.
        /// The constructor's m_LockPolicy is a different object and guards only node reloads and
        /// copies.
        /// </summary>
        public ILockPolicy GetLockPolicy()
        {
            return this.m_ReceiverProviderLockPolicy;
        }

        public void SetLockPolicy(ILockPolicy value)
        {
            this.m_ReceiverProviderLockPolicy = value;
        }

        /// <summary>
        /// Under m_LockPolicy, creates a new configuration root node and reads the managed object
        /// node for this managed object from it. It disposes the previous managed object wrapper,
        /// stores the new one, and points the root wrapper and the nodes holder at the new root.
        /// Detach is called only after every hand-over has succeeded, and the finally blocks
        /// dispose the wrappers on every path. The audit archive root node is then created and
        /// handed to the nodes holder.
        /// </summary>
        public void InitializeNodes()
        {
            using (var holder = new AutoLock(this.m_LockPolicy))
            {
                var wrapper = WrappersHelper.CreateResourceWrapper(GetConfigurationRootNodeContainerProvider().Create());
                try
                {
                    var managedObjectWrapper = WrappersHelper.CreateResourceWrapper(wrapper.Get().GetManagedObjectNode(GetManagedObject().Name), true);
                    try
                    {
                        this.m_ManagedObjectWrapper?.Dispose();
                        this.m_ManagedObjectWrapper = managedObjectWrapper.Detach();
                        this.m_ConfigurationRootNodeContainer.SetTarget(wrapper.Get());
                        this.m_ConfigurationNodesContainer.Set(wrapper.Get());
                        wrapper.Detach();
                    }
                    finally
                    {
                        managedObjectWrapper?.Dispose();
                    }
                }
                finally
                {
                    wrapper?.Dispose();
                }

                using (var auditArchiveRootNode = WrappersHelper.CreateResourceWrapper(GetAuditArchiveRootNodeProvider().Create()))
                {
                    this.m_ConfigurationNodesContainer.Set(auditArchiveRootNode.Detach());
                }
            }
        }

        /// <summary>
        /// Disposes the managed object node and both root node wrappers. The root node itself is
        /// disposed separately by DisposeConfigurationContainer.
        /// </summary>
        public void ReleaseResources()
        {
            this.m_ManagedObjectWrapper?.Dispose();
            this.m_ConfigurationRootNodeContainer?.Dispose();
            this.m_ConfigurationRootNodeThreadSafeWrapper?.Dispose();
        }
    }
}
