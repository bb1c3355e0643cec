/*
 * Runs the service's background work as timer-scheduled tasks of five kinds: initialization,
 * configuration, synchronization, default data collection and state-in-time. Each kind has its own
 * timer scheduler, tracked task collection and int flag. Start schedules the initialization task.
 * When that task succeeds it schedules the configuration and synchronization tasks; when it fails
 * it retries itself later. Callers schedule the default data collection and state-in-time tasks
 * together. Most work reads shared objects from a lazily built Parameters instance, and run flags
 * updated by compare-exchange keep two runs of the same kind from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

using Common.Logging;

using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Collections;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Core.Services;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit;
using Ellavan.Spa.Common.Wrappers;
using Ellavan.Spa.Core;
using ProductConfigurationHelper = Ellavan.Spa.Core.ProductConfigurationHelper;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager;
using Ellavan.Spa.Services.SpaService.Tasks.SynchronizationTask;

using static Ellavan.Spa.Common.Utils;

using Task = Ellavan.Spa.Common.Task;
using TaskStatus = Ellavan.Spa.Common.Core.Tasks.TaskStatus;
using LogEventLevel = Ellavan.Spa.Common.Core.Logging.LogEventLevel;

namespace Ellavan.Spa.Services.SpaService.BackgroundTaskManager
{
  internal sealed partial class BackgroundTaskManager : Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager.IBackgroundTaskManager,
                                                        Ellavan.Spa.Common.Core.Tasks.IBackgroundTaskManager,
                                                        IDisposable
  {
    private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Every LogEventLevel value, built once. UpdateHealthData passes it to SetReportedLogLevels.
    /// </summary>
    private static readonly HashSet<LogEventLevel> AllLogEventLevels = EnumExtensions.GetValues<LogEventLevel>().ToHashSet();

    /// <summary>
    /// Kept so the Parameters factory in parametersWrapper can build initialization data from it.
    /// </summary>
    private readonly ICreationPolicy<IInitializationData> initializationDataPolicy;

    /// <summary>
    /// Invoked at the start of the initialization and default data collection handlers, before any
    /// other work in them.
    /// </summary>
    private readonly Action prepareMapsAction;
    /// <summary>
    /// Receives unexpected-error events until parametersWrapper has built its value; see
    /// getHealthDataSetWriter.
    /// </summary>
    private readonly IDataSetWriter<LogEventInfo> earlyHealthDataWriter;
    /// <summary>
    /// Passed to every Task created here and to the work objects, and polled by the scheduling and
    /// waiting loops.
    /// </summary>
    private readonly CancellationToken cancellationToken;

    /// <summary>
    /// One scheduler per task kind, because StartTime is set on the scheduler just before each
    /// ScheduleTaskCore call.
    /// </summary>
    private readonly ITimerTaskScheduler initializationTaskTimerTaskScheduler;
    private readonly ITimerTaskScheduler configurationTaskTimerTaskScheduler;
    private readonly ITimerTaskScheduler synchronizationTaskTimerTaskScheduler;
    private readonly ITimerTaskScheduler defaultDataCollectionTaskTimerTaskScheduler;
    private readonly ITimerTaskScheduler stateInTimeTaskTimerTaskScheduler;

    /// <summary>
    /// Built on first Get() through BackgroundTaskManagerHelper.GetParameters under a monitor lock,
    /// so any method that calls Get() may trigger creation. Dispose, getHealthDataSetWriter and the
    /// schedule methods check IsValueCreated first so they don't trigger creation themselves.
    /// </summary>
    private readonly LazyWrapper<Parameters> parametersWrapper;

    /// <summary>
    /// Provides CompareExchange for the run flags below and the lock objects handed to the task
    /// classes.
    /// </summary>
    private readonly IThreadingModel defaultDataCollectionThreadingModel;
    /// <summary>
    /// Passed to DefaultDataCollectionTask, StoreEventsTask and ConfigurationTask users as a shared
    /// lock.
    /// </summary>
    private readonly ILockPolicy configurationTaskExecutionLock;
    /// <summary>
    /// Handed to every AgentManager built in this class, so all of them share one lock instance.
    /// </summary>
    private readonly ILockPolicy synchronizationTaskExecutionLock;

    /// <summary>
    /// Flags are ints holding Convert.ToInt32(false) = 0 or Convert.ToInt32(true) = 1, because
    /// CompareExchange, VolatileRead and VolatileWrite need an int field. For the default data
    /// collection, configuration, synchronization and state-in-time flags, 1 means a run is in
    /// progress.
    /// </summary>
    private int defaultDataCollectionTaskInitializationMode = Convert.ToInt32(false);
    private int configurationTaskScheduleLock = Convert.ToInt32(false);
    private int synchronizationTaskScheduleLock = Convert.ToInt32(false);
    private int stateInTimeTaskScheduleLock = Convert.ToInt32(false);
    /// <summary>
    /// Unlike the other flags, 1 here means the first initialization handler has finished.
    /// enterInitializationTaskMode sets it, and no method shown resets it.
    /// </summary>
    private int initializationTaskScheduleLock = Convert.ToInt32(false);

    /// <summary>
    /// Tasks handed to ScheduleTaskCore, kept as reference-counted wrappers so Stop and
    /// WaitBackroundTasksComplete can wait on them. Completed entries are pruned at the start of
    /// each run.
    /// </summary>
    private readonly ReferenceCountWrapperCollection<Task> initializationTasks = new ReferenceCountWrapperCollection<Task>(new MultithreadedModel<MonitorResourceLock>());
    private readonly ReferenceCountWrapperCollection<Task> configurationTasks = new ReferenceCountWrapperCollection<Task>(new MultithreadedModel<MonitorResourceLock>());
    private readonly ReferenceCountWrapperCollection<Task> synchronizationTasks = new ReferenceCountWrapperCollection<Task>(new MultithreadedModel<MonitorResourceLock>());
    private readonly ReferenceCountWrapperCollection<Task> defaultDataCollectionTasks = new ReferenceCountWrapperCollection<Task>(new MultithreadedModel<MonitorResourceLock>());
    private readonly ReferenceCountWrapperCollection<Task> stateInTimeTasks = new ReferenceCountWrapperCollection<Task>(new MultithreadedModel<MonitorResourceLock>());

    /// <summary>
    /// Volatile so Dispose and Start on other threads see the latest value. It is set only after
    /// ScheduleInitializationTask returns.
    /// </summary>
    private volatile bool isStarted = false;

    /// <summary>
    /// One-second delay before the first initialization run.
    /// </summary>
    private readonly TimeSpan minTaskTimerInterval = new TimeSpan(0, 0, 1);
    /// <summary>
    /// Thirty minutes, used as the retry delay after a failed initialization. It is also the
    /// default period when the configuration or synchronization period can't be read because
    /// Parameters isn't built yet.
    /// </summary>
    private readonly TimeSpan maxTaskTimerInterval = new TimeSpan(0, 30, 0);

    /// <summary>
    /// Only stores dependencies and creates schedulers and locks. Parameters are not built until
    /// first used.
    /// </summary>
    public BackgroundTaskManager(ICreationPolicy<IInitializationData> dataPolicy,
                                 Action prepareMaps,
                                 IDataSetWriter<LogEventInfo> earlyWriter,
                                 CancellationToken token)
    {
      this.initializationDataPolicy = dataPolicy;
      prepareMapsAction = prepareMaps;
      earlyHealthDataWriter = earlyWriter;

      // Every scheduler comes from this policy's Create, one call per task kind.
      var timerTaskSchedulerPolicy = CreationPolicyFactory.Create(BackgroundTaskManagerHelper.GetDefaultTimerTaskScheduler);

      initializationTaskTimerTaskScheduler = timerTaskSchedulerPolicy.Create();
      configurationTaskTimerTaskScheduler = timerTaskSchedulerPolicy.Create();
      synchronizationTaskTimerTaskScheduler = timerTaskSchedulerPolicy.Create();
      defaultDataCollectionTaskTimerTaskScheduler = timerTaskSchedulerPolicy.Create();
      stateInTimeTaskTimerTaskScheduler = timerTaskSchedulerPolicy.Create();

      // The factory captures dataPolicy and token, so Parameters is built with the same
      // cancellation token the tasks use.
      parametersWrapper = new LazyWrapper<Parameters>(() => BackgroundTaskManagerHelper.GetParameters(dataPolicy, token), new MonitorResourceLock());

      cancellationToken = token;

      defaultDataCollectionThreadingModel = new MultithreadedModel<MonitorResourceLock>();
      defaultDataCollectionTaskInitializationMode = Convert.ToInt32(false);
      configurationTaskScheduleLock = Convert.ToInt32(false);
      synchronizationTaskScheduleLock = Convert.ToInt32(false);
      stateInTimeTaskScheduleLock = Convert.ToInt32(false);
      initializationTaskScheduleLock = Convert.ToInt32(false);

      // Both execution locks come from the same threading model that performs the flag
      // compare-exchanges.
      configurationTaskExecutionLock = defaultDataCollectionThreadingModel.CreateLockObject();
      synchronizationTaskExecutionLock = defaultDataCollectionThreadingModel.CreateLockObject();

      isStarted = false;
    }

    /// <summary>
    /// If the manager is still running, Dispose stops it with a zero wait. Only the initialization,
    /// configuration and synchronization schedulers are disposed here.
    /// </summary>
    public void Dispose()
    {
      if (isStarted)
      {
        // A zero TimeSpan makes every WaitForFinishedTasks call in Stop use a zero wait.
        Stop(new TimeSpan());
      }

      synchronizationTaskTimerTaskScheduler.Dispose();
      initializationTaskTimerTaskScheduler.Dispose();
      configurationTaskTimerTaskScheduler.Dispose();

      // The IsValueCreated check keeps Dispose from building Parameters only to dispose them.
      if (parametersWrapper.IsValueCreated)
      {
        BackgroundTaskManagerHelper.DisposeParameters(parametersWrapper.Get());
      }
    }

    /// <summary>
    /// Throws InvalidOperationException on a second call while started. After Stop, Start can be
    /// called again.
    /// </summary>
    public void Start()
    {
      if (isStarted)
      {
        throw new InvalidOperationException("Manager has been already started");
      }

      // The first initialization run starts after minTaskTimerInterval (1 s). Its handler then
      // decides which tasks to schedule next.
      ScheduleInitializationTask(minTaskTimerInterval);
      isStarted = true;
    }

    /// <summary>
    /// Removes pending tasks from four schedulers and waits up to waitTime for each kind's tracked
    /// tasks. The kinds are handled in order: initialization, configuration, synchronization,
    /// default data collection. The state-in-time scheduler is not touched here.
    /// </summary>
    public void Stop(TimeSpan waitTime)
    {
      Logger.DebugFormat(CultureInfo.InvariantCulture, "Trying to cancel all tasks. Waiting interval is {0}ms.", waitTime.TotalMilliseconds);

      // The using blocks dispose the extracted task lists only after all four waits have finished.
      using (var initializationTasksWrapper = WrappersHelper.Create(initializationTaskTimerTaskScheduler.ExtractScheduledTasks()))
      using (var defaultDataCollectionTasksWrapper = WrappersHelper.Create(defaultDataCollectionTaskTimerTaskScheduler.ExtractScheduledTasks()))
      using (var synchronizationTasksWrapper = WrappersHelper.Create(synchronizationTaskTimerTaskScheduler.ExtractScheduledTasks()))
      using (var configurationTasksWrapper = WrappersHelper.Create(configurationTaskTimerTaskScheduler.ExtractScheduledTasks()))
      {
        Logger.Debug("Waiting for finished initialization tasks...");
        // Each call gets the full waitTime, so the total wait can reach four times waitTime.
        BackgroundTaskManagerHelper.WaitForFinishedTasks(initializationTasks, initializationTasksWrapper.Get(), waitTime);
        Logger.Debug("Waiting for finished configuration tasks...");
        BackgroundTaskManagerHelper.WaitForFinishedTasks(configurationTasks, configurationTasksWrapper.Get(), waitTime);
        Logger.Debug("Waiting for finished synchronization tasks...");
        BackgroundTaskManagerHelper.WaitForFinishedTasks(synchronizationTasks, synchronizationTasksWrapper.Get(), waitTime);
        Logger.Debug("Waiting for finished default data collection tasks...");
        BackgroundTaskManagerHelper.WaitForFinishedTasks(defaultDataCollectionTasks, defaultDataCollectionTasksWrapper.Get(), waitTime);
      }

      Logger.Debug("Canceled all tasks.");
      isStarted = false;
    }

    /// <summary>
    /// Returns the report parameters at once, with paths fixed at call time, although the
    /// collection itself runs only after the delay `wait`. A state-in-time task is scheduled with
    /// the same delay.
    /// </summary>
    public ChangeSummaryReportParameters ScheduleDefaultDataCollectionTask(TimeSpan wait, bool applyEtalonArchiveCleanup)
    {
      Logger.InfoFormat(CultureInfo.InvariantCulture, "Scheduling default data collection task with wait time '{0}'.", wait);

      // The trigger time is the current UTC time when the task is scheduled, not when it runs.
      var report = createDefaultReport(DateTime.UtcNow);

      // StartTime must be set before ScheduleTaskCore, because the scheduler reads it as the delay
      // for the task being added.
      defaultDataCollectionTaskTimerTaskScheduler.StartTime = wait;
      BackgroundTaskManagerHelper.ScheduleTaskCore(
        new Task(() => DefaultDataCollectionTaskHandler(applyEtalonArchiveCleanup, report), cancellationToken),
        defaultDataCollectionTasks,
        defaultDataCollectionTaskTimerTaskScheduler);

      // The null result of ScheduleChangeReportTask is discarded, and `report` from this method is
      // returned instead.
      ScheduleChangeReportTask(wait, applyEtalonArchiveCleanup);

      return report;
    }

    /// <summary>
    /// Returns Scheduled while a default data collection handler holds its run flag. Otherwise it
    /// returns Completed if the health provider reports the daily task done, and null if not. The
    /// non-scheduled branch builds Parameters if they don't exist yet.
    /// </summary>
    public TaskStatus? GetDefaultDataCollectionTaskStatus()
    {
      Logger.Trace($"Getting ‘{nameof(GetDefaultDataCollectionTaskStatus)}’.");

      TaskStatus? status;
      // VolatileRead sees the flag written by the handler's CompareExchange and VolatileWrite on
      // another thread.
      if (Thread.VolatileRead(ref defaultDataCollectionTaskInitializationMode) == Convert.ToInt32(true))
      {
        status = TaskStatus.Scheduled;
      }
      else
      {
        // default(TaskStatus?) is null, which means the task is neither running nor completed.
        status = parametersWrapper.Get().HealthProvider.IsDailyTaskHasBeenCompleted() ? TaskStatus.Completed : default(TaskStatus?);
      }

      if (Logger.IsTraceEnabled)
        Logger.TraceFormat(CultureInfo.InvariantCulture, @"Got ‘{0}’ from ‘GetDefaultDataCollectionTaskStatus’.", status.HasValue ? status.ToString() : "<null>");

      return status;
    }

    /// <summary>
    /// Returns Completed or null, and never Scheduled.
    /// </summary>
    public TaskStatus? GetSynchronizationDataCollectionTaskStatus()
    {
      return !parametersWrapper.Get().HealthProvider.IsSynchronizationTaskHasBeenCompleted() ? default(TaskStatus?) : TaskStatus.Completed;
    }

    /// <summary>
    /// Builds a fresh AgentManager over the current Parameters on each call, with the same
    /// arguments the task runners use.
    /// </summary>
    public bool IsAgentDeploying()
    {
      Logger.Trace("Checking whether agent is being deployed...");

      var installDir = ProductConfigurationHelper.GetProductInstallationPath();
      var sharePointServiceProviderPolicy = BackgroundTaskManagerHelper.GetSharePointServiceProvider(parametersWrapper.Get().ManagedObjectConfiguration);
      // Parameters are fetched again for each argument. Get() on the built wrapper returns the
      // same instance, so the arguments stay consistent.
      bool deploying = new AgentManager(new ConfigurationProxy(parametersWrapper.Get().ManagedObjectConfiguration, parametersWrapper.Get().HealthProvider),
                                        parametersWrapper.Get().ConsoleConfiguration,
                                        ProductInfo.Get().Version,
                                        installDir,
                                        sharePointServiceProviderPolicy,
                                        synchronizationTaskExecutionLock,
                                        parametersWrapper.Get().HealthProvider).IsAgentDeploying(cancellationToken);

      if (Logger.IsTraceEnabled)
      {
        Logger.Trace(deploying ? "Agent is being deployed." : "Agent is not being deployed.");
      }

      return deploying;
    }

    /// <summary>
    /// The cancellation token parameter hides the field, so deployment follows the caller's token,
    /// not the manager's.
    /// </summary>
    public void DeployAgentIfNeeded(CancellationToken cancellationToken)
    {
      var healthProvider = parametersWrapper.Get().HealthProvider;
      var installDir = ProductConfigurationHelper.GetProductInstallationPath();
      var sharePointServiceProviderPolicy = BackgroundTaskManagerHelper.GetSharePointServiceProvider(parametersWrapper.Get().ManagedObjectConfiguration);
      new AgentManager(new ConfigurationProxy(parametersWrapper.Get().ManagedObjectConfiguration, healthProvider),
                       parametersWrapper.Get().ConsoleConfiguration,
                       ProductInfo.Get().Version,
                       installDir,
                       sharePointServiceProviderPolicy,
                       synchronizationTaskExecutionLock,
                       healthProvider)
            .DeployAgentIfNeeded(cancellationToken);
    }

    /// <summary>
    /// A non-empty default data collection scheduler means a task was scheduled through
    /// ScheduleDefaultDataCollectionTask and hasn't been extracted yet.
    /// </summary>
    public bool IsCustomDefaultDataCollectionTaskExists()
    {
      Logger.Trace("Checking if custom scheduled task exists...");
      bool exists = !defaultDataCollectionTaskTimerTaskScheduler.IsEmpty;
      if (Logger.IsTraceEnabled)
      {
        Logger.Trace(exists ? "Custom scheduled task exists." : "Custom scheduled task does not exist.");
      }

      return exists;
    }

    /// <summary>
    /// Creates the report folder through AuditDataManager for triggerTime and returns parameters
    /// holding the temp store folder and the health data file path.
    /// ScheduleDefaultDataCollectionTask fixes these values before the task runs.
    /// </summary>
    private ChangeSummaryReportParameters createDefaultReport(DateTime triggerTime)
    {
      // TempDataPath is read while holding the console configuration's lock, because other threads
      // may update that configuration.
      var storeFolder = ExecuteWithLock(parametersWrapper.Get().ConsoleConfiguration, () => parametersWrapper.Get().ConsoleConfiguration.TempDataPath);
      var manager = new AuditDataManager(storeFolder);
      // `reportDataFilePath` is the report folder. GetDefaultFileName builds the health data file
      // path from it.
      var reportDataFilePath = manager.CreateReport(triggerTime).GetFolder();

      return new ChangeSummaryReportParameters(
        parametersWrapper.Get().ItemKey,
        storeFolder,
        HealthDataProviderFactory.GetDefaultFileName(reportDataFilePath),
        triggerTime);
    }

    /// <summary>
    /// Before Parameters exist, errors go to the early writer passed to the constructor. After that
    /// they go to the Parameters health provider.
    /// </summary>
    private IDataSetWriter<LogEventInfo> getHealthDataSetWriter()
    {
      return parametersWrapper.IsValueCreated ? parametersWrapper.Get().HealthProvider : earlyHealthDataWriter;
    }

    /// <summary>
    /// Runs one default data collection. It waits for the first initialization, re-runs the
    /// configuration and synchronization steps, then executes DefaultDataCollectionTask. Afterwards
    /// it records status and health data even if the run failed. A run that finds another run in
    /// progress returns at once.
    /// </summary>
    private void DefaultDataCollectionTaskHandler(bool isApplyBackup, ChangeSummaryReportParameters report)
    {
      prepareMapsAction();

      Logger.Info("Starting default data collection task.");

      // Stays true until the task object is built. Exceptions thrown by Execute itself leave the
      // catch blocks below without logging them again.
      var errorOccured = true;

      try
      {
        // Pruning first keeps the collection from holding finished tasks across daily runs.
        defaultDataCollectionTasks.RemoveWhere(t => t.IsCompleted);

        // The flag moves 0→1 only if it is 0. If CompareExchange returns 1, another run owns the
        // flag and this run leaves without touching it.
        if (defaultDataCollectionThreadingModel.CompareExchange(ref defaultDataCollectionTaskInitializationMode, Convert.ToInt32(true), Convert.ToInt32(false)) == Convert.ToInt32(true))
        {
          Logger.Info("Task cannot be started. Already running.");
          return;
        }

        DefaultDataCollectionTaskResult result = null;
        var healthProxy = parametersWrapper.Get().HealthProvider;
        try
        {
          // Marks the task Scheduled with no levels, which GetDefaultDataCollectionTaskStatus also
          // reports while the flag is set. The provider is then reset before collection.
          healthProxy.SetDefaultDataCollectionTaskStatus(TaskStatus.Scheduled, new HashSet<LogEventLevel>());
          healthProxy.Reset();

          // Blocks until the first initialization handler has finished, or until cancellation. The
          // wait has no timeout.
          WaitForInitializationTaskExecution();

          // A forced update is requested either by configuration or by the caller asking for the
          // etalon archive cleanup (isApplyBackup).
          var doForceUpdate = parametersWrapper.Get().ManagedObjectConfiguration.CommonConfiguration.DailyForceUpdate ||
                              isApplyBackup;

          // A forced update also turns off synchronize-only-when-changed, for example force=true
          // gives (false, true). Collection goes on whatever this call returns.
          ExecuteInitializationTask(!doForceUpdate, doForceUpdate, healthProxy, false);

          var eventFileWriterHolder = parametersWrapper.Get().EventWriters;
          // One file writer per event kind: content, security and view. Each wraps the matching
          // writer in Parameters.EventWriters.
          var fileEventWriters = new List<IFileEventWriter>
                                 {
                                   new FileEventWriter<Ellavan.SharePoint.Audit.Services.Interfaces.Event>(eventFileWriterHolder.ContentWriter),
                                   new FileEventWriter<Ellavan.SharePoint.Audit.Services.Interfaces.SecurityEvent>(eventFileWriterHolder.SecurityWriter),
                                   new FileEventWriter<Ellavan.SharePoint.Audit.Services.Interfaces.ViewEvent>(eventFileWriterHolder.ViewWriter.EventFileWriter)
                                 };

          var defaultDataCollectionTask = new DefaultDataCollectionTask(
            parametersWrapper.Get().ManagedObjectConfiguration,
            parametersWrapper.Get().ConsoleConfiguration,
            fileEventWriters,
            report,
            parametersWrapper.Get().AuditArchiveManager,
            healthProxy,
            parametersWrapper.Get().ItemKey,
            parametersWrapper.Get().HostConfigurationManager,
            parametersWrapper.Get().LicenseManager,
            configurationTaskExecutionLock,
            cancellationToken);

          // Cleared just before Execute, so from here only the finally block and the rethrow
          // apply. Execute's own errors are not logged here as unexpected.
          errorOccured = false;

          result = defaultDataCollectionTask.Execute();
          Logger.Debug("Default data collect task has been done.");
        }
        finally
        {
          // Both finally calls are wrapped in ExecuteNoThrowAction so that a failure in one still
          // lets the other run and the flag be cleared. `result` is still null if Execute didn't
          // return.
          ActionHelper.ExecuteNoThrowAction(
            () => healthProxy.SetDefaultDataCollectionTaskStatus(TaskStatus.Completed, GetCannotBeReportedLogLevels(healthProxy)),
            "Error in <SetDefaultDataCollectionTaskStatus>.",
            Logger);

          ActionHelper.ExecuteNoThrowAction(
            () => WriteHealthData(healthProxy, report.HealthDataPath, GetCannotBeReportedLogLevels(healthProxy), result),
            "Error in <WriteHealthData>.",
            Logger);

          // Releases the run flag taken by the CompareExchange, so the next scheduled run and
          // GetDefaultDataCollectionTaskStatus see 0.
          Thread.VolatileWrite(ref defaultDataCollectionTaskInitializationMode, Convert.ToInt32(false));
        }
      }
      catch (OperationCanceledException)
      {
        // Cancellation is logged only if it came before the task object was built, and it is
        // swallowed, not rethrown.
        if (errorOccured)
          Ellavan.Spa.Common.Core.Logging.LogUtils.LogOperationCanceled(Logger);
      }
      catch (Exception ex)
      {
        // Other exceptions are always rethrown to the task infrastructure. They are logged as
        // unexpected only if they came during setup.
        if (errorOccured)
          Ellavan.Spa.Core.Logging.LogUtils.LogUnexpectedError(getHealthDataSetWriter(), ex);
        throw;
      }
    }

    /// <summary>
    /// Writes the per-report health data file first, then sets the live provider's status to
    /// Completed with the given levels.
    /// </summary>
    private static void WriteHealthData(
      IHealthDataProvider healthDataProxy,
      string healthDataFilePath,
      HashSet<LogEventLevel> healthDataSummaryLevel,
      DefaultDataCollectionTaskResult result)
    {
      UpdateHealthData(healthDataFilePath, result, healthDataProxy);
      healthDataProxy.SetDefaultDataCollectionTaskStatus(TaskStatus.Completed, healthDataSummaryLevel);
    }

    /// <summary>
    /// Builds a new health data file at healthDataFilePath. It starts from an empty HealthData of
    /// the current version and records the completed status plus the merged level set.
    /// </summary>
    private static void UpdateHealthData(string healthDataFilePath, DefaultDataCollectionTaskResult result, IHealthDataProvider healthDataProvider)
    {
      // Merges the levels returned by SetReportedLogLevels(all levels) with the levels the
      // collection result reported.
      var healthDataSummaryLevel = new HashSet<LogEventLevel>(healthDataProvider.SetReportedLogLevels(AllLogEventLevels).Union(result.ReportedLogLevels));

      // Set on the file storage first, so the file begins as a fresh current-version document
      // before the provider opens it.
      var healthData = new HealthData(HealthData.GetCurrentVersion());
      var healthDataFileStorage = HealthDataProviderFactory.GetDefaultStorageAccessor(healthDataFilePath);
      healthDataFileStorage.Set(healthData);

      // A single-threaded provider with a null writer is enough, because only this method touches
      // the new file. The using block disposes it right after the two updates.
      using (var healthDataProvider2 = HealthDataProviderFactory.GetDefault(healthDataFileStorage, new SingleThreadedModel(), new NullDataSetWriter<LogEventInfo>()))
      {
        // Logs the highest level in the set, or Trace when the set is empty.
        Logger.InfoFormat("Setting reported log levels to [{0}].",
                          healthDataSummaryLevel.Any()
                            ? healthDataSummaryLevel.Max()
                            : LogEventLevel.Trace);
        healthDataProvider2.SetDefaultDataCollectionTaskStatus(TaskStatus.Completed, new HashSet<LogEventLevel>());
        healthDataProvider2.SetNotReportedLogLevels(healthDataSummaryLevel);
      }
    }

    /// <summary>
    /// Returns the levels for which no problem was logged. No errors and no warnings gives every
    /// level. Errors without warnings gives {Warning}. Warnings without errors gives {Error,
    /// Fatal}. Both present gives an empty set.
    /// </summary>
    private static HashSet<LogEventLevel> GetCannotBeReportedLogLevels(HealthProviderProxy healthProvider)
    {
      var healthDataSummaryLevel = new HashSet<LogEventLevel>();

      // With a clean log every enum value is added, Trace and Debug included, not only Error,
      // Fatal and Warning.
      if (!healthProvider.HasErrors && !healthProvider.HasWarnings)
      {
        healthDataSummaryLevel.Assign(EnumExtensions.GetValues<LogEventLevel>());
      }
      else
      {
        // Error and Fatal are added together, since HasErrors is the provider's only check for
        // both.
        if (!healthProvider.HasErrors)
        {
          healthDataSummaryLevel.Add(LogEventLevel.Error);
          healthDataSummaryLevel.Add(LogEventLevel.Fatal);
        }

        if (!healthProvider.HasWarnings)
        {
          healthDataSummaryLevel.Add(LogEventLevel.Warning);
        }
      }

      return healthDataSummaryLevel;
    }

    /// <summary>
    /// Runs the two phases of initialization in order: configuration, then synchronization. It
    /// returns true only if both finish. A false from the configuration phase skips the
    /// synchronization phase.
    /// </summary>
    private bool ExecuteInitializationTask(bool synchronizeOnlyWhenChanged, bool forceUpdateConfiguration, HealthProviderProxy healthProvider, bool visibleInUI)
    {
      Logger.Info("Trying to execute initialization task...");

      // Each phase runs through ExecuteNoThrowFunction with false as its fallback result and a
      // phase-specific error handler from BackgroundTaskManagerHelper.
      var waitingResult = ActionHelper.ExecuteNoThrowFunction(
        () => WaitAndRunConfigurationTask(synchronizeOnlyWhenChanged, forceUpdateConfiguration, healthProvider),
        BackgroundTaskManagerHelper.WaitAndRunConfigurationTaskHandlerError,
        false,
        ExceptionHelper.OperationCanceledExceptionType);

      // The initialization handler reschedules itself when this method returns false. The default
      // data collection handler carries on regardless.
      if (!waitingResult)
      {
        Logger.Error("Initialization task has been skipped.");
        return false;
      }

      // The synchronization phase starts only after the configuration phase has returned true.
      waitingResult = ActionHelper.ExecuteNoThrowFunction(
        () => WaitAndRunSynchronizedTask(healthProvider, visibleInUI),
        BackgroundTaskManagerHelper.WaitAndRunSynchronizedTaskHandlerError,
        false,
        ExceptionHelper.OperationCanceledExceptionType);

      if (!waitingResult)
      {
        Logger.Error("Initialization task has been skipped.");
        return false;
      }

      Logger.Info("Initialization task has been executed.");
      return waitingResult;
    }

    /// <summary>
    /// Waits for running configuration tasks, then tries to run one itself. If another run holds
    /// the configuration flag, it waits for that run to finish instead. Returns false only when a
    /// wait times out or is canceled, after logging an incomplete-sync event.
    /// </summary>
    private bool WaitAndRunConfigurationTask(bool synchronizeOnlyWhenChanged, bool forceUpdateConfiguration, HealthProviderProxy healthProvider)
    {
      Logger.Info("Waiting configuration task");

      // SynchronizationTaskWaitTimeout is read under the configuration's lock and used for both
      // waits in this method.
      var taskExecutionTimeout = ExecuteWithLock(parametersWrapper.Get().ManagedObjectConfiguration, () => parametersWrapper.Get().ManagedObjectConfiguration.CommonConfiguration.SynchronizationTaskWaitTimeout);
      // Waiting first lets an already scheduled configuration run finish before a new one starts
      // with the caller's flags.
      if (!WaitConfigurationTaskFinished(taskExecutionTimeout, cancellationToken))
      {
        Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(healthProvider, EventsHelper.GetIncompleteSyncTaskEvent());
        return false;
      }

      // false here means the configuration flag was taken by a concurrent run. The second wait
      // then stands in for running it.
      if (!RunConfigurationTaskCore(synchronizeOnlyWhenChanged, forceUpdateConfiguration, healthProvider, false))
      {
        Logger.Info("Waiting configuration task complete.");

        if (!WaitConfigurationTaskFinished(taskExecutionTimeout, cancellationToken))
        {
          Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(healthProvider, EventsHelper.GetIncompleteSyncTaskEvent());
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Does for the synchronization step what WaitAndRunConfigurationTask does for the
    /// configuration step, with the same timeout source.
    /// </summary>
    private bool WaitAndRunSynchronizedTask(HealthProviderProxy healthProvider, bool visibleInUI)
    {
      Logger.Info("Waiting configuration & synchronization task...");

      var taskExecutionTimeout = ExecuteWithLock(parametersWrapper.Get().ManagedObjectConfiguration, () => parametersWrapper.Get().ManagedObjectConfiguration.CommonConfiguration.SynchronizationTaskWaitTimeout);

      if (!WaitSynchronizeTaskFinished(taskExecutionTimeout, cancellationToken))
      {
        Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(healthProvider, EventsHelper.GetIncompleteSyncTaskEvent());
        return false;
      }

      // A false result means a concurrent synchronization run holds the flag, so this method waits
      // for that run instead.
      if (!RunSynchronizeTaskCore(healthProvider, false, visibleInUI))
      {
        Logger.Info("Waiting configuration & synchronization task complete.");

        if (!WaitSynchronizeTaskFinished(taskExecutionTimeout, cancellationToken))
        {
          Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(healthProvider, EventsHelper.GetIncompleteSyncTaskEvent());
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Returns the remaining time from TimeUtils.GetRemainingTime. When that is 10 seconds or less,
    /// it returns a full day instead. For example, a remaining time of 00:00:07 gives 24:00:00,
    /// while 00:05:00 is returned unchanged.
    /// </summary>
    private static TimeSpan GetNextDayWaiting(TimeSpan waitingTime)
    {
      // If to execute manager in first day on midnight, then time = 00:00:00
      // Next day task will be executed just in 24h.
      var remainingTime = TimeUtils.GetRemainingTime(waitingTime);
      // Days, hours and minutes must all be zero, so 01:00:05 stays 01:00:05 even though its
      // Seconds is 5.
      return remainingTime.Days == 0 && remainingTime.Hours == 0 && remainingTime.Minutes == 0 && remainingTime.Seconds <= 10
               ? new TimeSpan(24, 0, 0)
               : remainingTime;
    }

    #region initialization task

    /// <summary>
    /// StartTime is set before scheduling because the scheduler takes the delay from it.
    /// </summary>
    private void ScheduleInitializationTask(TimeSpan waitingTime)
    {
      Logger.InfoFormat(CultureInfo.InvariantCulture, "Scheduling initialization task with wait time '{0}'.", waitingTime);

      // Used with minTaskTimerInterval by Start and with maxTaskTimerInterval for retries.
      initializationTaskTimerTaskScheduler.StartTime = waitingTime;
      BackgroundTaskManagerHelper.ScheduleTaskCore(new Task(initializationTaskHandler, cancellationToken), initializationTasks, initializationTaskTimerTaskScheduler);
    }

    /// <summary>
    /// Runs one initialization attempt. On success it schedules the configuration and
    /// synchronization tasks. On failure or an exception it schedules itself again in 30 minutes.
    /// In all cases it then sets the initialization flag that releases
    /// WaitForInitializationTaskExecution.
    /// </summary>
    private void initializationTaskHandler()
    {
      try
      {
        prepareMapsAction();
        Logger.Info("Starting initialization task...");

        //Execute InitializationTask (SynchronizationTask + ConfigurationTask) and wait for
        //the end of both tasks, ignore exception if task has been canceled.
        if (!ExecuteInitializationTask(true, false, parametersWrapper.Get().HealthProvider, true))
        {
          // A skipped attempt is retried after maxTaskTimerInterval (30 min).
          ScheduleInitializationTask(maxTaskTimerInterval);
        }
        else
        {
          // The configuration task is scheduled before the synchronization task.
          ScheduleConfigurationTask();
          SynchronizeTask();
        }

        Logger.Info("Initialization task complete.");
      }
      catch (Exception ex)
      {
        // The error goes to both the class logger and the health writer. The early writer is used
        // if Parameters failed to build.
        Logger.Error("Initialization task failed.", ex);
        Ellavan.Spa.Core.Logging.LogUtils.LogUnexpectedError(getHealthDataSetWriter(), ex);
        ScheduleInitializationTask(maxTaskTimerInterval);
      }
      finally
      {
        //Mode initialization done
        enterInitializationTaskMode();
      }
    }

    /// <summary>
    /// Sets the initialization flag to 1, which ends every WaitCore loop on it.
    /// </summary>
    private void enterInitializationTaskMode()
    {
      enterExecuteMode(ref initializationTaskScheduleLock);
    }

    /// <summary>
    /// Blocks, polling once a second, until the first initialization handler has run its finally
    /// block. Returns false only on cancellation, because the timeout is TimeSpan.MaxValue.
    /// </summary>
    public bool WaitForInitializationTaskExecution()
    {
      // With TimeSpan.MaxValue the elapsed-time check in WaitCore is never met, so only the flag
      // or the token ends the loop.
      bool res = WaitCore(ref initializationTaskScheduleLock, TimeSpan.MaxValue, cancellationToken);
      if (!res)
      {
        Logger.Info("Skipping configuration task by reason of waiting...");
      }
      return res;
    }

    #endregion initialization task

    #region synchronization task

    /// <summary>
    /// Schedules the next synchronization run after SynchronizeTimePeriod. If Parameters aren't
    /// built yet it uses 30 minutes. When cancellation has been requested it schedules nothing.
    /// </summary>
    private void SynchronizeTask()
    {
      // The 30-minute default applies only when Parameters don't exist. The check below avoids
      // building them here.
      var synchronizationDelay = maxTaskTimerInterval;
      if (!cancellationToken.IsCancellationRequested)
      {
        if (parametersWrapper.IsValueCreated)
        {
          synchronizationDelay = ExecuteWithLock(parametersWrapper.Get().ManagedObjectConfiguration, () => parametersWrapper.Get().ManagedObjectConfiguration.CommonConfiguration.SynchronizeTimePeriod);
        }
        Logger.Info(string.Format(CultureInfo.InvariantCulture, "Scheduling synchronization task with start time '{0}'.", synchronizationDelay));
      }
      else
      {
        Logger.Info("Terminating Synchronization...");
        return;
      }

      // StartTime must be set before ScheduleTaskCore picks up the delay.
      synchronizationTaskTimerTaskScheduler.StartTime = synchronizationDelay;
      BackgroundTaskManagerHelper.ScheduleTaskCore(new Task(SynchronizeTaskHandler, cancellationToken), synchronizationTasks, synchronizationTaskTimerTaskScheduler);
    }

    /// <summary>
    /// Runs one StoreEventsTask if no other synchronization run holds the flag, and returns false
    /// if one does. The finally block always clears the flag and marks synchronization Completed
    /// once the flag was taken.
    /// </summary>
    private bool RunSynchronizeTaskCore(HealthProviderProxy healthProvider, bool visibleInUI, bool forceUpdateConfiguration)
    {
      try
      {
        // Removes finished tasks so that later waits only see live ones.
        synchronizationTasks.RemoveWhere(t => t.IsCompleted);

        // The flag moves 0→1 only if it is 0. When CompareExchange returns 1, another run owns it,
        // and returning before the inner try leaves that run's flag untouched.
        if (defaultDataCollectionThreadingModel.CompareExchange(ref synchronizationTaskScheduleLock, Convert.ToInt32(true), Convert.ToInt32(false)) == Convert.ToInt32(true))
          return false;

        try
        {
          var installDir = ProductConfigurationHelper.GetProductInstallationPath();
          var sharePointServiceProviderPolicy = BackgroundTaskManagerHelper.GetSharePointServiceProvider(parametersWrapper.Get().ManagedObjectConfiguration);

          var agentManager = new AgentManager(new ConfigurationProxy(parametersWrapper.Get().ManagedObjectConfiguration, healthProvider),
                                              parametersWrapper.Get().ConsoleConfiguration,
                                              ProductInfo.Get().Version,
                                              installDir,
                                              sharePointServiceProviderPolicy,
                                              synchronizationTaskExecutionLock,
                                              healthProvider);

          var task = new StoreEventsTask(forceUpdateConfiguration,
                                         parametersWrapper.Get().ManagedObject,
                                         parametersWrapper.Get().ManagedObjectConfiguration,
                                         parametersWrapper.Get().ConsoleConfiguration,
                                         parametersWrapper.Get().CacheDataManager,
                                         sharePointServiceProviderPolicy,
                                         new EventWriterHolder(parametersWrapper.Get().EventWriters.ContentWriter, parametersWrapper.Get().EventWriters.SecurityWriter, parametersWrapper.Get().EventWriters.ViewWriter),
                                         parametersWrapper.Get().AuditArchiveManager,
                                         agentManager,
                                         parametersWrapper.Get().LicenseManager,
                                         healthProvider,
                                         parametersWrapper.Get().ItemKey,
                                         parametersWrapper.Get().HostConfigurationManager,
                                         configurationTaskExecutionLock,
                                         cancellationToken);

          // Clearing visibleInUI before Execute means the catch blocks log only errors raised
          // while building the agent manager or the task. Errors from Execute are rethrown
          // unlogged.
          visibleInUI = false;
          task.Execute();
          return true;
        }
        finally
        {
          // The flag is released before the status update, so a failing status call can't leave
          // the flag stuck at 1.
          Thread.VolatileWrite(ref synchronizationTaskScheduleLock, Convert.ToInt32(false));
          healthProvider.SetSynchronizationTaskStatus(TaskStatus.Completed, new HashSet<LogEventLevel>());
        }
      }
      catch (OperationCanceledException)
      {
        if (visibleInUI)
          Ellavan.Spa.Common.Core.Logging.LogUtils.LogOperationCanceled(Logger);
        throw;
      }
      catch (Exception ex)
      {
        if (visibleInUI)
          Ellavan.Spa.Core.Logging.LogUtils.LogUnexpectedError(healthProvider, ex);
        throw;
      }
    }

    /// <summary>
    /// Waits for running synchronization tasks within the timeout. Returns false on timeout or
    /// cancellation.
    /// </summary>
    private bool WaitSynchronizeTaskFinished(TimeSpan taskWaitTimespan, CancellationToken cancellationToken)
    {
      if (!WaitBackroundTasksComplete(synchronizationTasks, taskWaitTimespan, cancellationToken))
      {
        Logger.Info("Skipping next task by reason of waiting...");
        return false;
      }
      return true;
    }

    #endregion synchronization task

    #region configuration task

    /// <summary>
    /// Schedules the next configuration run after ConfigurationTimePeriod, or after 30 minutes if
    /// Parameters aren't built. It schedules nothing after cancellation or when the period is
    /// negative.
    /// </summary>
    private void ScheduleConfigurationTask()
    {
      var nextTaskWaitTime = maxTaskTimerInterval;
      if (!cancellationToken.IsCancellationRequested)
      {
        if (parametersWrapper.IsValueCreated)
        {
          nextTaskWaitTime = ExecuteWithLock(parametersWrapper.Get().ManagedObjectConfiguration, () => parametersWrapper.Get().ManagedObjectConfiguration.CommonConfiguration.ConfigurationTimePeriod);
        }
      }
      else
      {
        Logger.Info("Terminating Declared State");
        return;
      }

      // A negative period stops the configuration chain. No further configuration task is
      // scheduled from here.
      if (nextTaskWaitTime < TimeSpan.Zero)
      {
        Logger.Info(string.Format(CultureInfo.InvariantCulture, "The DataCollection tasks are stopped because the trial period has expired", nextTaskWaitTime));
        return;
      }

      // StartTime is set immediately before ScheduleTaskCore, as in the other schedule methods.
      configurationTaskTimerTaskScheduler.StartTime = nextTaskWaitTime;
      BackgroundTaskManagerHelper.ScheduleTaskCore(new Task(ConfigurationTaskHandler, cancellationToken), configurationTasks, configurationTaskTimerTaskScheduler);
      Logger.Info(string.Format(CultureInfo.InvariantCulture, "Scheduling Declared State task with wait time '{0}'.", nextTaskWaitTime));
    }

    /// <summary>
    /// Runs one ConfigurationTask with a ConfigurationSynchronizer set to the caller's two flags.
    /// It returns false without running if another configuration run holds the flag.
    /// </summary>
    private bool RunConfigurationTaskCore(bool synchronizeOnlyWhenChanged, bool forceUpdateConfiguration, HealthProviderProxy healthProvider, bool visibleInUI)
    {
      try
      {
        // Pruning here keeps WaitConfigurationTaskFinished from seeing tasks that have already
        // finished.
        configurationTasks.RemoveWhere(t => t.IsCompleted);

        // The same take-or-leave compare-exchange as the synchronization runner, but on the
        // configuration flag.
        if (defaultDataCollectionThreadingModel.CompareExchange(ref configurationTaskScheduleLock, Convert.ToInt32(true), Convert.ToInt32(false)) == Convert.ToInt32(true))
          return false;

        try
        {
          var installDir = ProductConfigurationHelper.GetProductInstallationPath();
          var sharePointServiceProviderPolicy = BackgroundTaskManagerHelper.GetSharePointServiceProvider(parametersWrapper.Get().ManagedObjectConfiguration);

          var configurationSynchronizer = new ConfigurationSynchronizer(parametersWrapper.Get().ManagedObjectConfiguration,
                                                                        sharePointServiceProviderPolicy,
                                                                        parametersWrapper.Get().CacheDataManager,
                                                                        healthProvider,
                                                                        cancellationToken)
                                          {
                                            SynchronizeOnlyWhenChanged = synchronizeOnlyWhenChanged,
                                            ForceUpdateConfiguration = forceUpdateConfiguration
                                          };

          var agentManager = new AgentManager(new ConfigurationProxy(parametersWrapper.Get().ManagedObjectConfiguration, healthProvider),
                                              parametersWrapper.Get().ConsoleConfiguration,
                                              ProductInfo.Get().Version,
                                              installDir,
                                              sharePointServiceProviderPolicy,
                                              synchronizationTaskExecutionLock,
                                              healthProvider);

          var configurationTask = new ConfigurationTask(parametersWrapper.Get().ManagedObject,
                                                        parametersWrapper.Get().ManagedObjectConfiguration,
                                                        sharePointServiceProviderPolicy,
                                                        agentManager,
                                                        parametersWrapper.Get().LicenseManager,
                                                        configurationSynchronizer,
                                                        healthProvider,
                                                        parametersWrapper.Get().ItemKey,
                                                        parametersWrapper.Get().HostConfigurationManager,
                                                        cancellationToken);

          // From here on, errors are rethrown without logging, as in RunSynchronizeTaskCore.
          visibleInUI = false;
          configurationTask.Execute();
          return true;
        }
        finally
        {
          // Clears the configuration flag, then marks the synchronization status Completed, the
          // same status update RunSynchronizeTaskCore makes.
          Thread.VolatileWrite(ref configurationTaskScheduleLock, Convert.ToInt32(false));
          healthProvider.SetSynchronizationTaskStatus(TaskStatus.Completed, new HashSet<LogEventLevel>());
        }
      }
      catch (OperationCanceledException)
      {
        if (visibleInUI)
          Ellavan.Spa.Common.Core.Logging.LogUtils.LogOperationCanceled(Logger);
        throw;
      }
      catch (Exception ex)
      {
        if (visibleInUI)
          Ellavan.Spa.Core.Logging.LogUtils.LogUnexpectedError(healthProvider, ex);
        throw;
      }
    }

    /// <summary>
    /// Waits for running configuration tasks within the timeout. Returns false on timeout or
    /// cancellation.
    /// </summary>
    private bool WaitConfigurationTaskFinished(TimeSpan taskWaitTimespan, CancellationToken cancellationToken)
    {
      if (!WaitBackroundTasksComplete(configurationTasks, taskWaitTimespan, cancellationToken))
      {
        Logger.Info("Skipping next task by reason of waiting");
        return false;
      }

      return true;
    }

    #endregion configuration task

    #region state in time task

    /// <summary>
    /// Schedules one state-in-time run after `wait` on its own scheduler. isClearNeeded is not
    /// read, and the method returns null.
    /// </summary>
    private ChangeSummaryReportParameters ScheduleChangeReportTask(TimeSpan wait, bool isClearNeeded)
    {
      Logger.InfoFormat(CultureInfo.InvariantCulture, "ScheduleChangeReportTask tick: '{0}'", wait);
      stateInTimeTaskTimerTaskScheduler.StartTime = wait;
      BackgroundTaskManagerHelper.ScheduleTaskCore(new Task(StateInTimeTaskHandler, cancellationToken), stateInTimeTasks, stateInTimeTaskTimerTaskScheduler);
      return null;
    }

    /// <summary>
    /// Runs one StateInTimeTask unless another run holds the state-in-time flag, in which case it
    /// logs and returns false. Unlike the other runners, it doesn't update any health status.
    /// </summary>
    private bool RunStateInTimeTask(HealthProviderProxy healthProvider, bool visibleInUI)
    {
      Logger.Info("Executing StateInTimeTask");

      try
      {
        stateInTimeTasks.RemoveWhere(t => t.IsCompleted);

        // Same compare-exchange as the other runners, on stateInTimeTaskScheduleLock.
        if (defaultDataCollectionThreadingModel.CompareExchange(ref stateInTimeTaskScheduleLock, Convert.ToInt32(true), Convert.ToInt32(false)) == Convert.ToInt32(true))
        {
          Logger.Info("Skipping StateInTimeTask: task is running already.");
          return false;
        }

        try
        {
          var installDir = ProductConfigurationHelper.GetProductInstallationPath();
          var sharePointServiceProviderPolicy = BackgroundTaskManagerHelper.GetSharePointServiceProvider(parametersWrapper.Get().ManagedObjectConfiguration);

          var agentManager = new AgentManager(new ConfigurationProxy(parametersWrapper.Get().ManagedObjectConfiguration, healthProvider),
                                              parametersWrapper.Get().ConsoleConfiguration,
                                              ProductInfo.Get().Version,
                                              installDir,
                                              sharePointServiceProviderPolicy,
                                              synchronizationTaskExecutionLock,
                                              healthProvider);

          var task = new StateInTimeTask(parametersWrapper.Get().ManagedObject,
                                         parametersWrapper.Get().ManagedObjectConfiguration,
                                         parametersWrapper.Get().ConsoleConfiguration,
                                         sharePointServiceProviderPolicy,
                                         agentManager,
                                         parametersWrapper.Get().LicenseManager,
                                         healthProvider,
                                         parametersWrapper.Get().ItemKey,
                                         parametersWrapper.Get().HostConfigurationManager,
                                         cancellationToken);

          // Errors from Execute are rethrown without logging here, as in the other runners.
          visibleInUI = false;
          task.Execute();
          return true;
        }
        finally
        {
          // Releasing the flag in finally lets the next scheduled run proceed even after a failed
          // or canceled run.
          Thread.VolatileWrite(ref stateInTimeTaskScheduleLock, Convert.ToInt32(false));
        }
      }
      catch (OperationCanceledException)
      {
        if (visibleInUI)
          Ellavan.Spa.Common.Core.Logging.LogUtils.LogOperationCanceled(Logger);
        throw;
      }
      catch (Exception ex)
      {
        if (visibleInUI)
          Ellavan.Spa.Core.Logging.LogUtils.LogUnexpectedError(healthProvider, ex);
        throw;
      }
    }

    /// <summary>
    /// Task entry point. It passes visibleInUI true, so setup errors and cancellations are logged
    /// before being rethrown.
    /// </summary>
    private void StateInTimeTaskHandler()
    {
      RunStateInTimeTask(parametersWrapper.Get().HealthProvider, true);
    }

    #endregion state in time task

    /// <summary>
    /// Waits until every task in the collection that was Running at entry has completed. Each wait
    /// round is limited to `timeout`. Returns false as soon as one round times out or is canceled.
    /// Every wrapper taken from GetItems is released exactly once, completed ones inside the loop
    /// and the rest in finally.
    /// </summary>
    private static bool WaitBackroundTasksComplete(ReferenceCountWrapperCollection<Task> taskCollection, TimeSpan timeout, CancellationToken cancellationToken)
    {
      // Takes a snapshot of the tasks running at entry. Tasks that start later are not waited for.
      var runningTasks = taskCollection.GetItems(t => t.Status == Ellavan.Spa.Common.TaskStatus.Running).ToHashSet();
      try
      {
        while (runningTasks.Any())
        {
          // The wrappers are unwrapped into a set so that RemoveWhere below can check membership.
          var tasks = runningTasks.Select(w => w.Get()).ToHashSet();
          Logger.TraceFormat(CultureInfo.InvariantCulture, "Waiting for {1} task(s) with timeout '{0}'.", timeout, tasks.Count);

          // WaitAny returns after any one task finishes, so the loop runs once per completion. For
          // example, three running tasks finishing at different times give three rounds, each with
          // the full timeout.
          if (!Task.WaitAny(tasks.ToArray(), timeout, cancellationToken))
          {
            return false;
          }

          // Drops the finished tasks from the shared collection as well as from the local
          // snapshot.
          taskCollection.RemoveWhere(t => t.IsCompleted && tasks.Contains(t));

          var completedTasks = runningTasks.Where(w => w.Get().IsCompleted).ToList();
          Logger.TraceFormat(CultureInfo.InvariantCulture, "{0} task(s) completed.", completedTasks.Count);

          // The finished wrappers are collected before this removal, so they can be released
          // afterwards. Releasing them here keeps the finally block from releasing them a second
          // time.
          runningTasks.RemoveWhere(w => w.Get().IsCompleted);
          completedTasks.ForEach(w => w.Release());
        }
      }
      finally
      {
        // Releases wrappers still held after a timeout, a cancellation or an exception from
        // WaitAny.
        runningTasks.ForEach(w => w.Release());
      }

      return true;
    }

    /// <summary>
    /// Sets the given flag to 1 with a volatile write, so pollers in WaitCore on other threads see
    /// it.
    /// </summary>
    private static void enterExecuteMode(ref int taskExecutionLock)
    {
      Thread.VolatileWrite(ref taskExecutionLock, Convert.ToInt32(true));
    }

    /// <summary>
    /// Polls the flag once a second until it becomes 1. Returns false if cancellation is requested
    /// or the elapsed time passes taskWaitTimespan. For example, with 5 seconds it checks about six
    /// times before giving up. The timeout is measured with DateTime.Now.
    /// </summary>
    private static bool WaitCore(ref int taskExecutionLock, TimeSpan taskWaitTimespan, CancellationToken cancellationToken)
    {
      var waitStart = DateTime.Now;
      while (Thread.VolatileRead(ref taskExecutionLock) == Convert.ToInt32(false))
      {
        // The elapsed time is checked before cancellation on each pass. With TimeSpan.MaxValue
        // this check is never true.
        if (DateTime.Now - waitStart > taskWaitTimespan)
        {
          Logger.Info("Aborting wait: wait is timed out.");
          return false;
        }
        if (cancellationToken.IsCancellationRequested)
        {
          Logger.Info("Aborting wait: cancellation is requested.");
          return false;
        }
        // The one-second sleep is the polling interval, so a set flag is noticed up to about a
        // second late.
        Thread.Sleep(1000);
      }
      return true;
    }

    /// <summary>
    /// Builds Parameters if they don't exist yet, and reports whether that succeeded. A failure is
    /// logged to the health writer, which is still the early writer at that point, and the method
    /// returns false.
    /// </summary>
    private bool UpdateHealthDataProvider()
    {
      try
      {
        // The value is discarded, since Get() is called only for its side effect of creating
        // Parameters.
        parametersWrapper.Get();
        return true;
      }
      catch (Exception e)
      {
        Ellavan.Spa.Core.Logging.LogUtils.LogUnexpectedError(getHealthDataSetWriter(), e);
      }

      return false;
    }
  }
}
