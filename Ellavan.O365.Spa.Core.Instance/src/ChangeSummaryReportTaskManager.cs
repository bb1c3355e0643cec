/*
 * Runs the background work for one SharePoint site instance that collects audit data and produces
 * change summary reports. Starting the manager schedules an initialization run at once, and that
 * run schedules a periodic synchronize task if the synchronize manager has none. Data collection
 * tasks are scheduled by callers and run through the default data collection task manager, which
 * builds a ChangeSummaryReportTask. When a task finishes, its status is written to the health
 * provider under a shared lock. Every task reads its services from a ServiceContainer that is
 * built lazily from the instance initialization data on first use and released on dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.O365.Spa.Core.AuditArchive;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.Instance;
using Ellavan.O365.Spa.Core.Instance.Tasks;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.Spa.Core.Tasks;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Threading;
using Ellavan.Spa.Common.UserAgent.Interfaces;
using Ellavan.Spa.Common.Wrappers;
using Task = Ellavan.Spa.Common.Task;
using LogUtils = Ellavan.Spa.Common.Core.Logging.LogUtils;
using SpaLogUtils = Ellavan.O365.Spa.Core.Logging.LogUtils;

internal sealed partial class ChangeSummaryReportTaskManager : BackgroundTaskManager, IBackgroundTaskManager<ChangeSummaryReportParameters, HashSet<LogEventLevel>>, IDisposable
{
    private static readonly ILog Log;

    private readonly string siteUrl;
    private readonly HostItemKey hostItemKey;
    private readonly ICreationPolicy<IInstanceInitializationData> creationPolicy;
    private readonly Action initNotificationCallback;
    /// <summary>
    /// Delay before initialization is tried again after it fails (see OnInitializationError), 30
    /// minutes.
    /// </summary>
    private readonly TimeSpan initializationTimeout = TimeSpan.FromMinutes(30);
    /// <summary>
    /// Fallback polling interval for the synchronize task, used by GetPollingInterval only while
    /// the service container has not been built yet.
    /// </summary>
    private readonly TimeSpan syncTimeout = TimeSpan.FromMinutes(10);
    /// <summary>
    /// Holds every LogEventLevel value. ProcessSynchronizationResult passes it to
    /// SetReportedLogLevels after each synchronize run.
    /// </summary>
    private static readonly HashSet<LogEventLevel> AllStatusesSet = EnumExtensions.GetValues<LogEventLevel>().ToHashSet();
    private readonly ILogEventFactory logEventFactory;
    private readonly IDataSetWriter<LogEventInfo> systemEventWriter;
    /// <summary>
    /// Called with the health provider under statusLock before the reported levels are updated; its
    /// bool result is not read here.
    /// </summary>
    private readonly Func<IHealthDataProvider, bool> monitoringProcessCheck;
    /// <summary>
    /// Builds the ServiceContainer once through CreateInstanceConfiguration on the first Get(),
    /// guarded by its own monitor lock. Code that must not trigger that build, such as disposal,
    /// logging and polling, checks IsValueCreated first.
    /// </summary>
    private readonly LazyWrapper<ServiceContainer> confWrapper;
    private readonly ICreationPolicy<HealthProviderProxy> healthProviderCreationPolicy;
    private readonly SynchronizeTaskManager synchronizeTaskManager;
    private readonly DefaultDataCollectionTaskManager<ChangeSummaryReportParameters> defaultDataCollectionTaskManager;
    private readonly IScheduledTaskManager initializationTaskManager;
    private readonly SimpleTaskManager<ChangeSummaryReportTaskManager> initManager;
    /// <summary>
    /// Serializes SetTaskStatus and ProcessSynchronizationResult, so status writes from data
    /// collection and from synchronization never interleave on a health provider.
    /// </summary>
    private readonly ILockPolicy statusLock;
    /// <summary>
    /// Created in the constructor, refreshed with the current configuration before each synchronize
    /// run, used by the audit archive copier, and disposed in DisposeCore.
    /// </summary>
    private readonly SharePointServiceProvider spService;

    static ChangeSummaryReportTaskManager()
    {
        Log = LogManager.GetCurrentClassLogger();
    }

    public ChangeSummaryReportTaskManager(
        string spSiteUrl,
        string spUserAgent,
        HostItemKey hostKey,
        ICreationPolicy<IInstanceInitializationData> instanceInitDataPolicy,
        Action initializationNotificationCallback,
        IDataSetWriter<LogEventInfo> systemDataWriter,
        ICreationPolicy<ITimerTaskScheduler> synchronizeTaskScheduler,
        ILogEventFactory logEventFactory,
        Func<IHealthDataProvider, bool> monitoringProcessHandler,
        System.Threading.CancellationToken aCancellationToken)
        : base(aCancellationToken)
    {
        siteUrl = spSiteUrl;
        hostItemKey = hostKey;
        creationPolicy = instanceInitDataPolicy;
        initNotificationCallback = initializationNotificationCallback;
        systemEventWriter = systemDataWriter;
        monitoringProcessCheck = monitoringProcessHandler;
        var schedulerCreationPolicy = synchronizeTaskScheduler;
        this.logEventFactory = logEventFactory;

        // The SharePoint service gets its own token that wraps the manager's cancellation token,
        // so cancelling the manager also reaches SharePoint calls.
        spService = new SharePointServiceProvider(hostKey.ItemId, spUserAgent, spSiteUrl, new CancellationToken(aCancellationToken));

        // Nothing is built here. CreateInstanceConfiguration runs only when confWrapper.Get() is
        // first called.
        confWrapper = new LazyWrapper<ServiceContainer>(CreateInstanceConfiguration, new MonitorResourceLock());

        // Adapts GetHealthProvider so the task managers get the container's health provider on
        // demand. Asking for it builds the container if it does not exist yet.
        healthProviderCreationPolicy = new CreationPolicyAdapter<HealthProviderProxy>(GetHealthProvider);
        statusLock = new MonitorResourceLock();

        // The init manager runs this object as its task. OnTaskExecuted does the initialization,
        // and an error schedules another try.
        initManager = new SimpleTaskManager<ChangeSummaryReportTaskManager>(schedulerCreationPolicy, GetThreadingModel(), Log);
        initManager.TaskExecuted += OnTaskExecuted;
        initManager.TaskError += OnInitializationError;
        initManager.TaskCanceled += OnInitializationCanceled;

        // Created before the data collection manager because that manager takes this instance as a
        // constructor argument.
        synchronizeTaskManager = new SynchronizeTaskManager(schedulerCreationPolicy, GetThreadingModel(), Log);
        synchronizeTaskManager.TaskCanceled += OnSynchronizationCanceled;
        synchronizeTaskManager.TaskError += OnSynchronizationError;

        // The data collection manager shares the scheduler creation policy with the other managers
        // but uses its own CasLock. Its events update health status and log cancellations, errors
        // and sync timeouts.
        defaultDataCollectionTaskManager =
            new DefaultDataCollectionTaskManager<ChangeSummaryReportParameters>(
                schedulerCreationPolicy, 
                GetThreadingModel(),
                synchronizeTaskManager, 
                Log,
                new CasLock());
        defaultDataCollectionTaskManager.TaskCanceled += OnInstanceInitializationCanceled;
        defaultDataCollectionTaskManager.TaskError += OnInstanceInitializationError;
        defaultDataCollectionTaskManager.TaskStarting += DefaultDataCollectionTaskManagerOnTaskStarting;
        defaultDataCollectionTaskManager.TaskFinished += DefaultDataCollectionTaskManagerOnTaskFinished;
        defaultDataCollectionTaskManager.SynchronizeTaskTimeoutReached += DefaultDataCollectionTaskManagerOnSynchronizeTaskTimeoutReached;

        // This manager calls synchronizeTaskScheduler.Create() once to get a scheduler of its own,
        // while the other three managers receive the creation policy itself.
        initializationTaskManager = new ScheduledTaskManager(
            synchronizeTaskScheduler.Create(),
            GetThreadingModel());
    }

    private void DefaultDataCollectionTaskManagerOnSynchronizeTaskTimeoutReached(
        object sender, SynchronizeTaskTimeoutReachedEventArgs e)
    {
        // Records the incomplete-sync event in the health provider carried by the event arguments,
        // not in the container's provider.
        LogUtils.LogEvent(e.HealthProvider, logEventFactory.GetIncompleteSyncTaskEvent());
    }

    public TaskStatus? GetDefaultDataCollectionTaskStatus()
    {
        Log.Trace("GetDefaultDataCollectionTaskStatus");

        // Running takes priority. Otherwise null means the daily task has not completed yet, so
        // there is no status to report, and Completed means it has completed.
        TaskStatus? result = defaultDataCollectionTaskManager.IsRunning()
            ? (TaskStatus?) TaskStatus.Running
            : (!IsDefaultDataCollectionTaskCompleted()
                ? null
                : (TaskStatus?) TaskStatus.Completed);

        // The check keeps the string formatting from running when trace logging is off.
        if (Log.IsTraceEnabled)
        {
            Log.TraceFormat(CultureInfo.InvariantCulture, "Initialization Task status: {0}", result.HasValue ? result.ToString() : "Not Applicable");
        }

        return result;
    }

    /// <summary>
    /// Builds the container if needed and returns each level whose summary count is non-zero. For
    /// example, {Error: 2, Warn: 0, Info: 5} gives {Error, Info}.
    /// </summary>
    public HashSet<LogEventLevel> GetCurrentStatus()
    {
        var summary = confWrapper.Get().GetHealthProvider().GetLogEventsSummary();
        return summary
            .Where(w => w.Value != 0)
            .Select(s => s.Key)                
            .ToHashSet();
    }

    public void Dispose()
    {
        DisposeCore();
    }

    /// <summary>
    /// With neither errors nor warnings, every level is returned. Otherwise the set is built up: no
    /// errors adds Error and Fatal, and no warnings adds Warn. So errors only gives {Warn},
    /// warnings only gives {Error, Fatal}, and both give an empty set.
    /// </summary>
    private static HashSet<LogEventLevel> GetHealthProviderStatus(HealthProviderProxy healthProvider)
    {
        HashSet<LogEventLevel> result = new HashSet<LogEventLevel>();

        if (!healthProvider.HasErrors && !healthProvider.HasWarnings)
        {
           result.Assign(EnumExtensions.GetValues<LogEventLevel>());
        }
        else
        {
            if (!healthProvider.HasErrors)
            {
                result.Add(LogEventLevel.Error);
                result.Add(LogEventLevel.Fatal);
            }

            if (!healthProvider.HasWarnings)
            {
                result.Add(LogEventLevel.Warn);
            }
        }

        return result;
    }

    /// <summary>
    /// Unlike an initialization error, a synchronize error is only logged and does not reschedule
    /// anything.
    /// </summary>
    private void OnSynchronizationError(object sender, ErrorEventArgs eventArgs)
    {
        Log.Error("An error occurred during execution of synchronize task");
        LogUnexpectedError(eventArgs.GetException());
    }

    private static void OnSynchronizationCanceled(object sender, EventArgs eventArgs)
    {
        LogUtils.LogOperationCanceled(Log, "Synchronizing task");
    }

    /// <summary>
    /// The handle returned by ScheduleTask is released at once, so no reference to the scheduled
    /// run is kept here.
    /// </summary>
    private void ScheduleInitTask(TimeSpan timeout)
    {
        Log.InfoFormat(CultureInfo.InvariantCulture, "Scheduling InitTask in {0}", timeout);
        initManager.ScheduleTask(timeout, this, CancellationToken).Release();
    }

    private static void OnInitializationCanceled(object sender, EventArgs eventArgs)
    {
        LogUtils.LogOperationCanceled(Log, "Synchronization task");
    }

    /// <summary>
    /// The exception goes both to the class log and to the health provider or system writer.
    /// Initialization is then retried after initializationTimeout.
    /// </summary>
    private void OnInitializationError(object sender, ErrorEventArgs eventArgs)
    {
        Log.Error("An error occurred during execution of initialization", eventArgs.GetException());
        LogUnexpectedError(eventArgs.GetException());
        ScheduleInitTask(GetInitializationTimeout());
    }

    /// <summary>
    /// An initialization run only makes sure a periodic synchronize task exists. A run after an
    /// error does the same check again.
    /// </summary>
    private void OnTaskExecuted(object sender, SimpleTaskManagerRunEventArgs<ChangeSummaryReportTaskManager> e)
    {
        Log.Info("Starting instance initialization");

        RecalculateSyncTaskTimeout();

        Log.Info("Initialization is complete");
    }

    /// <summary>
    /// Starting the manager runs initialization immediately, with a zero delay.
    /// </summary>
    protected override void StartTaskCore()
    {
        ScheduleInitTask(TimeSpan.Zero);
    }

    /// <summary>
    /// Builds the service container on the first call.
    /// </summary>
    private HealthProviderProxy GetHealthProvider()
    {
        return confWrapper.Get().GetHealthProvider();
    }

    /// <summary>
    /// Reads the daily-task flag from the container's health provider, building the container if it
    /// does not exist yet.
    /// </summary>
    private bool IsDefaultDataCollectionTaskCompleted()
    {
        return confWrapper.Get().GetHealthProvider().IsDailyTaskHasBeenCompleted();
    }

    /// <summary>
    /// Stops running work first, with no wait. Then it disposes the four task managers and the
    /// SharePoint service. Container resources are released only when the container was built, so
    /// disposal never calls CreateInstanceConfiguration.
    /// </summary>
    private void DisposeCore()
    {
        if (IsStarted())
        {
            Stop(TimeSpan.Zero);
        }

        initializationTaskManager.Dispose();
        defaultDataCollectionTaskManager.Dispose();
        synchronizeTaskManager.Dispose();
        initManager.Dispose();

        spService?.Dispose();

        if (confWrapper.IsValueCreated)
        {
            ReleaseResources(confWrapper.Get());
        }
    }

    /// <summary>
    /// Wraps the caller's parameters with the callbacks the data collection manager needs: the
    /// collection body, the sync-start handler, health provider policies and a wait-timeout reader.
    /// The two boolean flags are passed as false and true.
    /// </summary>
    public ReferenceCountWrapper<Task> ScheduleDefaultDataCollectionTask(TimeSpan startInterval,
        ChangeSummaryReportParameters taskParameters, CancellationToken cancellationToken)
    {
        Log.InfoFormat(CultureInfo.InvariantCulture, "Scheduling Default Data Collection Task in {0}", startInterval);

        var defaultDataCollectionTaskParams = new DefaultDataCollectionTaskParameters<ChangeSummaryReportParameters>(
            DefaultDataCollectionTaskManagerOnTaskStarting,
            SynchronizeTaskManagerOnTaskStarting,
            healthProviderCreationPolicy,
            healthProviderCreationPolicy,
            () =>
            {
                // The wait timeout is read from configuration each time the delegate runs, through
                // a new managed object node that is disposed right after.
                using(var managedObjectNode = confWrapper.Get().GetManagedObjectNodeFactory().Create())
                    return confWrapper.Get().GetManagedObjectConfigurationFactory().Create(managedObjectNode).Configuration.SynchronizationTaskWaitTimeout;
            },
            taskParameters,
            false,
            true);

        return defaultDataCollectionTaskManager.ScheduleTask(startInterval,
            defaultDataCollectionTaskParams, cancellationToken);
    }

    /// <summary>
    /// The body of a data collection run. It builds a ChangeSummaryReportTask that writes audit
    /// records through the container's audit file writer and returns the result of its Generate
    /// call.
    /// </summary>
    private DefaultDataCollectionTaskResult DefaultDataCollectionTaskManagerOnTaskStarting(
        IHealthDataProvider healthProvider, ChangeSummaryReportParameters taskParameters, 
        Reference<bool> needGenerateEvents, CancellationToken cancellationToken, 
        bool isCollectSynchronyzationTaskRecords, bool isSynchronyzationHasEvents)
    {
        var eventWriterProvider = confWrapper.Get().GetAuditRecordWriter();
        var dataProcessor = new ChangeSummaryReportTask(
            new List<IFileEventWriter>
            {
                new FileEventWriter<AuditRecord>(eventWriterProvider.GetFileWriter().EventFileWriter)
            }, healthProvider, confWrapper.Get().GetLicenseManager(), taskParameters, cancellationToken);

        // The flag is cleared before Generate runs, so it stays false even if Generate throws.
        needGenerateEvents.Value = false;

        return dataProcessor.Generate();
    }

    /// <summary>
    /// Run as a data collection task starts: it notifies the owner, marks the task Running with an
    /// empty level set, and then resets the health provider.
    /// </summary>
    private void DefaultDataCollectionTaskManagerOnTaskStarting(object sender, DefaultDataCollectionTaskEventArgs<ChangeSummaryReportParameters> eventArgs)
    {
        initNotificationCallback();
        eventArgs.HealthProvider.SetDefaultDataCollectionTaskStatus(TaskStatus.Running, new HashSet<LogEventLevel>());
        eventArgs.HealthProvider.Reset();
    }

    /// <summary>
    /// The status write is wrapped so that a failure is only logged and never ends the finish
    /// handler. GetHealthProviderStatus is evaluated inside that wrapper as well.
    /// </summary>
    private void DefaultDataCollectionTaskManagerOnTaskFinished(object sender, DefaultDataCollectionTaskFinishEventArgs<ChangeSummaryReportParameters> eventArgs)
    {
        var healthProvider = eventArgs.HealthProvider;
        string healthDataPath = eventArgs.Context.HealthDataPath;

        ActionHelper.ExecuteNoThrowAction(() =>
            this.SetTaskStatus(healthProvider,
                healthDataPath,
                GetHealthProviderStatus(healthProvider),
                eventArgs.Result), 
            "Cannot set task status in PA storage",
            Log);
    }

    private void OnInstanceInitializationError(object sender, ErrorEventArgs eventArgs)
    {
        Log.Error("An error occurred while executing initialization task.");
        LogUnexpectedError(eventArgs.GetException());
    }

    private static void OnInstanceInitializationCanceled(object sender, EventArgs eventArgs)
    {
        LogUtils.LogOperationCanceled(Log, "Instance initialization");
    }

    /// <summary>
    /// Under statusLock, the task is always marked Completed with the computed levels. Status is
    /// written to the instance health data path only when a result exists and was not canceled.
    /// </summary>
    private void SetTaskStatus(IHealthDataProvider healthProvider, string instanceHealthDataPath, HashSet<LogEventLevel> newTaskStatus, 
        DefaultDataCollectionTaskResult taskResult)
    {
        using(new AutoLock(statusLock))
        {
            healthProvider.SetDefaultDataCollectionTaskStatus(TaskStatus.Completed, newTaskStatus);

            if (taskResult != null && !taskResult.IsCanceled)
            {
                SaveStatusToTask(instanceHealthDataPath, taskResult);
            }
        }
    }

    /// <summary>
    /// Writes a new HealthData of the current version at the given path, then opens a
    /// single-threaded provider on it with an event writer that discards events. That provider
    /// records Completed and stores the result's reported levels as not reported.
    /// </summary>
    private static void SaveStatusToTask(string instanceHealthDataPath, DefaultDataCollectionTaskResult taskResult)
    {
        var healthData = new HealthData(HealthData.GetCurrentVersion());

        var storageAccessor = HealthDataProviderFactory.GetDefaultStorageAccessor(instanceHealthDataPath);
        storageAccessor.Set(healthData);

        using (var healthProviderForTask = HealthDataProviderFactory.GetDefault(
            storageAccessor, 
            new SingleThreadedModel(), 
            new NullDataSetWriter<LogEventInfo>()))
        {
            // Logs the greatest reported level by enum order, or default(LogEventLevel) when there
            // is no result or the set is empty.
            Log.InfoFormat("Found the following: {0}", taskResult == null || !taskResult.ReportedLogLevels.Any() ? default(LogEventLevel) : taskResult.ReportedLogLevels.Max());
            
            healthProviderForTask.SetDefaultDataCollectionTaskStatus(TaskStatus.Completed, new HashSet<LogEventLevel>());
            healthProviderForTask.SetNotReportedLogLevels(taskResult?.ReportedLogLevels);
        }
    }

    /// <summary>
    /// A synchronize task is scheduled only when the synchronize manager holds none, so repeated
    /// initialization runs do not stack periodic tasks.
    /// </summary>
    private void RecalculateSyncTaskTimeout()
    {
        if (synchronizeTaskManager.IsEmpty)
        {
            ScheduleSynchronizeTask(TimeSpan.Zero);
        }
    }

    /// <summary>
    /// Called by the synchronize manager to get each period. It returns syncTimeout (10 minutes)
    /// until the container exists, and after that the configured SynchronizeTimePeriod. It does not
    /// force the container to be built.
    /// </summary>
    private TimeSpan GetPollingInterval()
    {
        TimeSpan interval = GetSyncTimeout();

        if (confWrapper.IsValueCreated)
        {
            using (var managedObjectNode = confWrapper.Get().GetManagedObjectNodeFactory().Create())
            {
                interval = confWrapper.Get().GetManagedObjectConfigurationFactory().Create(managedObjectNode).Configuration
                    .SynchronizeTimePeriod;
            }
        }

        return interval;
    }

    /// <summary>
    /// Schedules RunSynchronizationTask as a periodic task starting after startInterval, with
    /// GetPollingInterval supplying each interval. Both flags are passed as false.
    /// </summary>
    private void ScheduleSynchronizeTask(TimeSpan startInterval)
    {
        var synchronizeTaskParams = new SynchronizeTaskParameters(
            RunSynchronizationTask, healthProviderCreationPolicy, false, false);

        synchronizeTaskManager.SchedulePeriodicTask(startInterval,
            synchronizeTaskParams,
            GetPollingInterval, 
            CancellationToken);
    }

    /// <summary>
    /// The body of a synchronize run. It builds configuration from a fresh managed object node,
    /// refreshes the SharePoint service, resolves the tenant, and runs an AuditCollectionJob. All
    /// of this happens inside the node's using block, so the node stays alive for the whole job.
    /// </summary>
    private void SynchronizeTaskManagerOnTaskStarting(
        IHealthDataProvider healthProvider,
        bool isCollectSynchronyzationTaskRecords, 
        bool isSynchronyzationHasEvents,
        Reference<bool> needGenerateEvents,
        CancellationToken cancellationToken)
    {
        using (var managedObjectNode = confWrapper.Get().GetManagedObjectNodeFactory().Create())
        {
            var config = confWrapper.Get().GetManagedObjectConfigurationFactory().Create(managedObjectNode);
            // The SharePoint service is updated with this run's configuration before the tenant
            // lookup and the job use it.
            spService.Update(config);

            var tenantName = GetTenantName(spService, healthProvider);

            var configurationSynchronizer = new ConfigurationSynchronizer(spService, tenantName, config,
                healthProvider, cancellationToken, SystemDateTime.Instance);

            var eventWriterHolder = new EventWriterHolder(
                confWrapper.Get().GetAuditRecordWriter().GetFileWriter());

            var classifier = confWrapper.Get().GetClassifierPolicy().Create();

            var collectionJob = new AuditCollectionJob(
                confWrapper.Get().GetManagedObject(),
                hostItemKey,
                config,
                spService,
                eventWriterHolder,
                confWrapper.Get().GetAuditArchiveManager(),
                confWrapper.Get().GetLicenseManager(),
                confWrapper.Get().GetUserAgentProcessor(),
                configurationSynchronizer,
                classifier,
                confWrapper.Get().GetOmitHolder(),
                confWrapper.Get().GetSpSourceHolder(),
                healthProvider,
                isCollectSynchronyzationTaskRecords | isSynchronyzationHasEvents,
                cancellationToken);

            // Cleared before Run, so the flag is false even if the job throws.
            needGenerateEvents.Value = false;
            collectionJob.Run();
        }
    }

    /// <summary>
    /// Run as a synchronize task starts: it notifies the owner, marks synchronization Running with
    /// an empty level set, and then resets the provider.
    /// </summary>
    private void SynchronizeTaskManagerOnTaskStarting(HealthProviderProxy healthProvider)
    {
        initNotificationCallback();
        healthProvider.SetSynchronizationTaskStatus(TaskStatus.Running, 
            new HashSet<LogEventLevel>());
        healthProvider.Reset();
    }

    /// <summary>
    /// Under statusLock, this runs the monitoring check and then marks every level as reported.
    /// Next it sets the synchronize status to Completed, with an empty set if cancellation was
    /// requested or the computed set otherwise. Finally it writes back the set returned by
    /// SetReportedLogLevels as not reported.
    /// </summary>
    private void ProcessSynchronizationResult(
        HealthProviderProxy healthProvider, CancellationToken cancellationToken)
    {
        HashSet<LogEventLevel> notReportedLogLevels = null;

        using (new AutoLock(statusLock))
        {
            monitoringProcessCheck(healthProvider);

            notReportedLogLevels =
                healthProvider.SetReportedLogLevels(AllStatusesSet);

            healthProvider.SetSynchronizationTaskStatus(TaskStatus.Completed,
                cancellationToken.IsCancellationRequested ? new HashSet<LogEventLevel>() : 
                    GetHealthProviderStatus(healthProvider));

            healthProvider.SetNotReportedLogLevels(notReportedLogLevels);
        }
    }

    /// <summary>
    /// Creates the info service, reads its Tenant and disposes it. On failure the error is logged
    /// to the given writer and rethrown, so null comes back only when Tenant itself is null.
    /// </summary>
    private static string GetTenantName(
        ICreationPolicy<CustomResourceWrapper<IManagementDataService>> infoServiceFactory,
        IDataSetWriter<LogEventInfo> systemEventWriter)
    {
        string tenantName = null;

        try
        {
            using (var infoService = infoServiceFactory.Create())
            {
                tenantName = infoService.Get().Tenant;
            }
        }
        catch (Exception error)
        {
            SpaLogUtils.LogUnexpectedError(systemEventWriter, error);
            throw;
        }

        return tenantName;
    }

    /// <summary>
    /// Forces the container to be built. It returns false and logs the exception if building
    /// throws, and true otherwise.
    /// </summary>
    private bool ValidateAccessToSharePointSite()
    {
        bool isAccessValid;

        try
        {
            var tmp = confWrapper.Get();
            isAccessValid = true;
        }
        catch (Exception ex)
        {
            LogUnexpectedError(ex);
            isAccessValid = false;
        }

        return isAccessValid;
    }

    private static ITimerTaskScheduler GetInitializationTaskManager()
    {
        return TimerTaskScheduler.GetImmediateStartScheduler();
    }

    /// <summary>
    /// The writer target depends on whether the container exists; see GetLogWriter.
    /// </summary>
    private void LogUnexpectedError(Exception error)
    {
        SpaLogUtils.LogUnexpectedError(GetLogWriter(), error);
    }

    /// <summary>
    /// Before the container exists, errors go to the system event writer, so logging never starts
    /// the container build. Afterwards they go to the container's health provider.
    /// </summary>
    private IDataSetWriter<LogEventInfo> GetLogWriter()
    {
        return confWrapper.IsValueCreated ? confWrapper.Get().GetHealthProvider() : systemEventWriter;
    }

    /// <summary>
    /// Runs once, through confWrapper. It copies services from the initialization data into a new
    /// container and builds the audit writer, health proxy and archive manager. If any step throws,
    /// whatever was already set is released and the exception is rethrown.
    /// </summary>
    private ServiceContainer CreateInstanceConfiguration()
    {
        var instanceInitializationInfo = creationPolicy.Create();

        var result = new ServiceContainer();

        IRootNode rootNode;
        IConfigServer configServer;
        IConfigSubscriptionsMgr configSubscriptionsMgr;
        IConsoleConfiguration consoleConfiguration;
        IManagedObject managedObject;
        Func<string> siteUrlGetter;
        ILicenseManager licenseManager;
        ICreationPolicy<IManagedObjectNode> nodeMgr;
        IContextCreationPolicy<IManagedObjectConfiguration, IManagedObjectNode> contextMgr;

        try
        {
            nodeMgr = instanceInitializationInfo.ManagedObjectNodeFactory;
            contextMgr = instanceInitializationInfo.ManagedObjectConfigurationFactory;
            rootNode = instanceInitializationInfo.RootNode;
            // These two services come from factories invoked here, so each container gets its own
            // instances.
            configServer = instanceInitializationInfo.ConfigServerFactory();
            configSubscriptionsMgr = instanceInitializationInfo.SubscriptionsManagerFactory();
            consoleConfiguration = instanceInitializationInfo.ConsoleConfiguration;
            managedObject = instanceInitializationInfo.ManagedObject;
            siteUrlGetter = instanceInitializationInfo.GetItemValueFunc;
            licenseManager = instanceInitializationInfo.LicenseManager;

            result.SetManagedObjectNodeFactory(nodeMgr);
            result.SetManagedObjectConfigurationFactory(contextMgr);
            result.SetRootNode(rootNode);
            result.SetConfigServer(configServer);
            result.SetConfigSubscriptionsMgr(configSubscriptionsMgr);
            result.SetConsoleConfiguration(consoleConfiguration);
            result.SetManagedObject(managedObject);
            result.SetTenantNameProvider(siteUrlGetter);
            result.SetLicenseManager(licenseManager);

            // Pairs the initialization data's audit file writer with the audit record cache, so
            // SharePointEventWriterProvider can reach both.
            var dataManager = new KeyedEventWriter<AuditRecord, string>();
            dataManager.SetFileWriter(instanceInitializationInfo.AuditRecordWriter);
            dataManager.SetCache(instanceInitializationInfo.CacheDataManager.GetAuditRecordCacheManager());
            result.SetAuditRecordWriter(new SharePointEventWriterProvider(dataManager));

            // The health provider is wrapped in a proxy, which is later disposed by
            // ReleaseResources. A fixed set of event ids is set as CustomExcludeEvents.
            result.SetHealthProvider(new HealthProviderProxy(instanceInitializationInfo.HealthProvider, true)
            {
                CustomExcludeEvents = new HashSet<int> { 2013, 2012 },            
            });

            // Reads the console configuration and health provider back from the container, so
            // their setters must run before this. The wait policy uses the manager's cancellation
            // wait handle.
            var auditArchiveParams = new AuditArchiveManagerParams(
                instanceInitializationInfo.AuditArchiveDataFactory, result.GetConsoleConfiguration(), 
                AuditArchiveManagerParams.GetDefaultAuditArchiveCopierFactory(managedObject, result.GetConsoleConfiguration(),
                    siteUrl, siteUrlGetter, instanceInitializationInfo.UserAgentProcessor,
                    new WaitPolicy(CancellationToken.WaitHandle), result.GetHealthProvider(), spService),
                result.GetHealthProvider(),
                new MultithreadedModel<MonitorResourceLock>());

            result.SetClassifierPolicy(instanceInitializationInfo.ClassifierFactory);

            result.SetOmitHolder(instanceInitializationInfo.OmitHolder);
            result.SetSpSourceHolder(instanceInitializationInfo.SpSourceHolder);

            result.SetUserAgentProcessor(instanceInitializationInfo.UserAgentProcessor);

            result.SetAuditArchiveManager(new AuditArchiveManager(auditArchiveParams));
        }
        catch
        {
            ReleaseResources(result);
            throw;
        }

        return result;
    }

    /// <summary>
    /// Disposes only the archive manager, health provider and root node, skipping any that are null
    /// because construction stopped before they were set. Other services in the container are not
    /// disposed here.
    /// </summary>
    private static void ReleaseResources(ServiceContainer configuration)
    {
        if (configuration.GetAuditArchiveManager() != null)
            configuration.GetAuditArchiveManager().Dispose();
        if(configuration.GetHealthProvider() != null)
            configuration.GetHealthProvider().Dispose();

        configuration.GetRootNode()?.Dispose();
    }

    private TimeSpan GetInitializationTimeout()
    {
        return initializationTimeout;
    }

    private TimeSpan GetSyncTimeout()
    {
        return syncTimeout;
    }

    /// <summary>
    /// Holds the file writer and cache set during container construction. EventWriter and
    /// EventFileWriter both return the same file writer, and each member is null until its setter
    /// has run.
    /// </summary>
    private sealed class KeyedEventWriter<T0, T1> : ISharePointEventFileWriter<T0, T1>
    {
        private IKeyedEventCacheManager<string, T0, T1> cacheManager;
        private IFileDataSetWriter<T0> fileWriter;

        public IDataSetWriter<T0> EventWriter => EventFileWriter;

        public IKeyedEventCacheManager<string, T0, T1> Cache => cacheManager;

        public void SetCache(IKeyedEventCacheManager<string, T0, T1> cache)
        {
            cacheManager = cache;
        }

        public IFileDataSetWriter<T0> EventFileWriter => fileWriter;

        public void SetFileWriter(IFileDataSetWriter<T0> writer)
        {
            fileWriter = writer;
        }
    }

    /// <summary>
    /// Property bag filled by CreateInstanceConfiguration. Getters return null for anything not yet
    /// set, which ReleaseResources relies on after a partial build.
    /// </summary>
    private sealed class ServiceContainer
    {
        private IRootNode rootNode;
        private IConfigServer configServer;
        private IConfigSubscriptionsMgr configSubscriptionsMgr;
        private IConsoleConfiguration consoleConfiguration;
        private IManagedObject managedObject;
        private Func<string> tenantNameProvider;
        private ILicenseManager licenseManager;
        private SharePointEventWriterProvider auditRecordWriter;
        private HealthProviderProxy healthProvider;
        private AuditArchiveManager auditArchiveManager;
        private IUserAgentProcessor<string> userAgentProcessor;
        private ICreationPolicy<IAuditRecordClassifier> classifierPolicy;
        private IOmitHolder<SpDocumentOmitList> omitHolder;
        private ISpSourceHolder spSourceHolder;
        private ICreationPolicy<IManagedObjectNode> managedObjectNodeFactory;
        private IContextCreationPolicy<IManagedObjectConfiguration, IManagedObjectNode> managedObjectConfigurationFactory;

        public IRootNode GetRootNode()
        {
            return rootNode;
        }

        public void SetRootNode(IRootNode rootNodeValue)
        {
            rootNode = rootNodeValue;
        }

        public IConfigServer GetConfigServer()
        {
            return configServer;
        }

        public void SetConfigServer(IConfigServer configServerValue)
        {
            configServer = configServerValue;
        }

        public IConfigSubscriptionsMgr GetConfigSubscriptionsMgr()
        {
            return configSubscriptionsMgr;
        }

        public void SetConfigSubscriptionsMgr(IConfigSubscriptionsMgr cfgSubscriptionsMgr)
        {
            configSubscriptionsMgr = cfgSubscriptionsMgr;
        }

        public IConsoleConfiguration GetConsoleConfiguration()
        {
            return consoleConfiguration;
        }

        public void SetConsoleConfiguration(IConsoleConfiguration configuration)
        {
            consoleConfiguration = configuration;
        }

        public IManagedObject GetManagedObject()
        {
            return managedObject;
        }

        public void SetManagedObject(IManagedObject managedObjectValue)
        {
            managedObject = managedObjectValue;
        }

        public Func<string> GetTenantNameProvider()
        {
            return tenantNameProvider;
        }

        public void SetTenantNameProvider(Func<string> provider)
        {
            tenantNameProvider = provider;
        }

        public ILicenseManager GetLicenseManager()
        {
            return licenseManager;
        }

        public void SetLicenseManager(ILicenseManager licenseManagerValue)
        {
            licenseManager = licenseManagerValue;
        }

        public SharePointEventWriterProvider GetAuditRecordWriter()
        {
            return auditRecordWriter;
        }

        public void SetAuditRecordWriter(SharePointEventWriterProvider writer)
        {
            auditRecordWriter = writer;
        }

        public HealthProviderProxy GetHealthProvider()
        {
            return healthProvider;
        }

        public void SetHealthProvider(HealthProviderProxy healthProviderProxy)
        {
            healthProvider = healthProviderProxy;
        }

        public AuditArchiveManager GetAuditArchiveManager()
        {
            return auditArchiveManager;
        }

        public void SetAuditArchiveManager(AuditArchiveManager auditArchiveManagerValue)
        {
            auditArchiveManager = auditArchiveManagerValue;
        }

        public IUserAgentProcessor<string> GetUserAgentProcessor()
        {
            return userAgentProcessor;
        }

        public void SetUserAgentProcessor(IUserAgentProcessor<string> userAgentProcessorValue)
        {
            userAgentProcessor = userAgentProcessorValue;
        }

        public ICreationPolicy<IAuditRecordClassifier> GetClassifierPolicy()
        {
            return classifierPolicy;
        }

        public void SetClassifierPolicy(ICreationPolicy<IAuditRecordClassifier> classifierFactoryValue)
        {
            classifierPolicy = classifierFactoryValue;
        }

        public IOmitHolder<SpDocumentOmitList> GetOmitHolder()
        {
            return omitHolder;
        }

        public void SetOmitHolder(IOmitHolder<SpDocumentOmitList> omitHolderValue)
        {
            omitHolder = omitHolderValue;
        }

        public ISpSourceHolder GetSpSourceHolder()
        {
            return spSourceHolder;
        }

        public void SetSpSourceHolder(ISpSourceHolder sourceHolderValue)
        {
            spSourceHolder = sourceHolderValue;
        }

        public ICreationPolicy<IManagedObjectNode> GetManagedObjectNodeFactory()
        {
            return managedObjectNodeFactory;
        }

        public void SetManagedObjectNodeFactory(ICreationPolicy<IManagedObjectNode> configurationFactory)
        {
            managedObjectNodeFactory = configurationFactory;
        }

        public IContextCreationPolicy<IManagedObjectConfiguration, IManagedObjectNode> GetManagedObjectConfigurationFactory()
        {
            return managedObjectConfigurationFactory;
        }

        public void SetManagedObjectConfigurationFactory(IContextCreationPolicy<IManagedObjectConfiguration, IManagedObjectNode> configurationFactory)
        {
            managedObjectConfigurationFactory = configurationFactory;
        }
    }
}
