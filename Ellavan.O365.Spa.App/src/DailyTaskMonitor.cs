/*
 * Watches this instance's daily-task configuration node and reacts to its changes: a remote daily
 * task in a collector state schedules a collection on a timer task scheduler, and a
 * status-calculation request computes the status inline. Start creates the subscription under the
 * lock and starts it. If the monitor is marked started, Start also reads the stored scheduler data
 * once, because a run that finished while the service was inactive raises no callback. Each
 * collection runs DataCollectionService and writes the resulting status back to configuration.
 * Stop cancels the shared token source, removes the subscription and waits for scheduled tasks. A
 * non-null subscription is what marks the monitor as running.
 */
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.Spa.Core.Tasks;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Collections;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

using ITimerTask = Ellavan.Spa.Common.Task;
using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;
using CancellationTokenSource = Ellavan.Common.Sit.Cancellation.CancellationTokenSource;
using DailyTaskNode = Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.DailyTaskNode;

internal sealed partial class DailyTaskMonitor : IDisposable
{
    /// <summary>
    /// Passed to the subscription as the kind of node modification it listens for.
    /// </summary>
    private const EnumNodeModifyContent SubscriptionContent = (EnumNodeModifyContent)6;

    private static readonly ILog _log = LogManager.GetCurrentClassLogger();

    private readonly ILockPolicy _lock = new MonitorResourceLock();

    /// <summary>
    /// Holds the tasks handed to the timer scheduler so Stop can wait for them; completed entries
    /// are pruned each time a new task is scheduled.
    /// </summary>
    private readonly ReferenceCountWrapperCollection<ITimerTask> _scheduledTasks = new ReferenceCountWrapperCollection<ITimerTask>(new MultithreadedModel<MonitorResourceLock>());
    /// <summary>
    /// Replaced on each Start and disposed and nulled by Stop; callbacks take its token at the
    /// moment they run.
    /// </summary>
    private CancellationTokenSource _stopEventSource = new CancellationTokenSource();

    private IConfigServerSubscription _subscription;

    private readonly String _instanceId;
    private readonly IConfigServer _configServer;
    private readonly IConfigSubscriptionsMgr _subscriptionsMgr;
    private readonly IHostBackgroundTaskManager<RunRecord, LogLevelFilterResult> _taskManager;

    /// <summary>
    /// Set only through SetStarted; when true, Start also checks the stored daily-task data.
    /// </summary>
    private bool _isDailySchedulerActivited;

    private readonly ITimerTaskScheduler _timerTaskScheduler;
    private readonly IHealthDataProvider _healthDataProvider;

    public DailyTaskMonitor(
        String instanceId, 
        IConfigServer configServer, 
        IConfigSubscriptionsMgr subscriptionsMgr,
        IHostBackgroundTaskManager<RunRecord, LogLevelFilterResult> taskManager,
        IHealthDataProvider healthDataProvider,
        ICreationPolicy<ITimerTaskScheduler> timerTaskSchedulerCreator)
    {
        _configServer = configServer;
        _subscriptionsMgr = subscriptionsMgr;
        _subscription = null;

        _instanceId = instanceId;

        _taskManager = taskManager;
        _healthDataProvider = healthDataProvider;

        // One scheduler is created per monitor and reused across Start and Stop cycles.
        _timerTaskScheduler = timerTaskSchedulerCreator.Create();

        SetStarted(false);
    }

    #region DailyScheduler
    public void Start()
    {
        // A second Start while a subscription exists does nothing, so no duplicate subscription is
        // created.
        if (IsSchedulerStarted())
        {
            return;
        }

        // A fresh source is needed because Stop disposes and nulls the previous one.
        _stopEventSource = new CancellationTokenSource();

        // Assigned under the same lock that IsSchedulerStarted and Stop use to read and clear the
        // field.
        _lock.ExecuteWithLock(() => _subscription = DailyTaskConfig.CreateConfigSubscription(_subscriptionsMgr, _instanceId, SubscriptionCallback, SubscriptionContent));

        // Start listening changes in config
        _subscription.Start();

        // subscription callback is not invoked, if remote daily task was finished when service was inactive
        // This case should be processed separately
        if (GetStarted())
        {
            // Null unless a stored status exists and its state is a collector node name.
            var taskData = GetDailyTaskData();
            if (taskData != null && taskData.IsRemoteDailyTask)
            {
                _log.Info(StringLookup.Get(-1875310838));
                ScheduleCollection(taskData.StopEventName, taskData.IsForced, _stopEventSource.Token);
            }
        }
    }

    public void Stop(TimeSpan timeout)
    {
        // Cancelling first lets a running collection see the stop before the subscription is
        // removed and the wait begins; the null checks let Dispose call Stop again after an
        // earlier Stop.
        _stopEventSource?.Cancel();

        using (new AutoLock(_lock))
        {
            if (_subscription != null)
            {
                // Cleared under the lock, so IsSchedulerStarted reports false once Stop has passed
                // this point.
                RemoveSubscription(_subscription);
                _subscription = null;
            }
        }

        StopTaskScheduler(timeout);

        _stopEventSource?.Dispose();
        _stopEventSource = null;
    }

    public bool GetStarted()
    {
        return _isDailySchedulerActivited;
    }

    public void SetStarted(bool value)
    {
        _isDailySchedulerActivited = value;
    }

    public void Dispose()
    {
        Stop(TimeSpan.Zero);
    }

    #endregion

    #region Private methods

    private void StopTaskScheduler(TimeSpan timeout)
    {
        // The tasks taken out of the scheduler are wrapped so their references are released when
        // the using block ends.
        using (var wrappedScheduledTasks = WrappersHelper.Create(_timerTaskScheduler.ExtractScheduledTasks()))
        {
            _log.Debug(StringLookup.Get(-1875310762));
            WaitAndClearScheduledTaskList(_scheduledTasks, wrappedScheduledTasks.Get(), timeout);
        }
    }

    private DefaultDataCollectionTaskSchedulerData GetDailyTaskData()
    {
        _log.Info(StringLookup.Get(-1875310738));
        var status = DailyTaskConfig.LoadDailyTaskScheduler(_instanceId, _configServer, false);
        // For example, a stored state that is a collector node name returns the data; any other
        // state, a missing status or no stored data at all returns null.
        return (status?.Status != null && DailyTaskConfig.IsCollectorNodeName(status.Status.State))
            ? status : null;
    }

    private void SubscriptionCallback(IConfigServerSubscription sender, bool initial, IEnumerable<ISubscribeModification> mod)
    {
        // Uses the token of the current source, so a later Stop cancels collections scheduled from
        // this callback.
        HandleModification(mod, _stopEventSource.Token);
    }

    private void HandleModification(IEnumerable<ISubscribeModification> mod, CancellationToken stopToken)
    {
        ISubscribeModification dm = null;
        try
        {
            var hostId = DailyTaskConfig.BuildDailyTaskPath(_instanceId);

            if (!IsSchedulerStarted())
            {
                _log.InfoFormat(CultureInfo.InvariantCulture, StringLookup.Get(-1875310718), hostId);
            }
            _log.DebugFormat(CultureInfo.InvariantCulture, StringLookup.Get(-1875310605), hostId);

            // Only the first modification whose node name is a daily-task node is handled; if
            // there is none, the callback does nothing.
            dm = mod.FirstOrDefault(p => DailyTaskConfig.IsDailyTaskNodeName(p.ModifiedData.Name));
            
            if (dm == null) return;

            var state = dm.ModifiedData.GetAttributeString(DailyTaskNode.State, null);
            var stopEventName = dm.ModifiedData.GetAttributeString(DailyTaskNode.StopEventName, null);
            var isRemoteDailyTask = dm.ModifiedData.GetAttributeBool(DailyTaskNode.IsRemoteDailyTask, false);
            var isCalculateStatusTask = dm.ModifiedData.GetAttributeBool(DailyTaskNode.IsCalculateStatusTask, false);
            var isForced = dm.ModifiedData.GetAttributeBool(DailyTaskNode.IsForced, false);

            // The remote flag takes precedence: when both flags are set, only the collection path
            // runs, and only in a collector state.
            if (isRemoteDailyTask)
            {
                if (DailyTaskConfig.IsCollectorNodeName(state))
                {
                    ScheduleCollection(stopEventName, isForced, stopToken);
                }
                else
                {
                    // A null state is replaced by fixed text so the log line always has a value.
                    _log.DebugFormat(CultureInfo.InvariantCulture, StringLookup.Get(-1875311594), hostId, state ?? StringLookup.Get(-1875309671));
                }
            }
            else if (isCalculateStatusTask)
            {
                StartMonitorServicesStatusForced();
            }
        }
        catch (Exception ex)
        {
            // Every exception is logged and recorded here and never reaches the subscription that
            // called back.
            _log.Error(StringLookup.Get(-1875311545), ex);

            LogUnexpectedError(ex, false);
        }
    }

    private void ScheduleCollection(string stopDailyTaskEventName, bool isForced, CancellationToken stopEvent)
    {
        // Pruning completed tasks keeps the list from growing with every scheduled collection.
        _scheduledTasks.RemoveWhere(t => t.IsCompleted);
        // The arguments are captured now, and the collection runs later on the scheduler.
        ScheduleTask(new ITimerTask(() => StartCollection(stopDailyTaskEventName, isForced, stopEvent)), _scheduledTasks, _timerTaskScheduler);
        _log.Info(StringLookup.Get(-1875311467));
    }

    private void StartCollection(string stopDailyTaskEventName, bool isForced, CancellationToken stopEvent)
    {
        EventWaitHandle exitEventHandle = null;
        try
        {
            // An empty name runs without an exit handle; a name that cannot be opened skips the
            // run entirely.
            if (!string.IsNullOrEmpty(stopDailyTaskEventName) && 
                !IsEventOpen(stopDailyTaskEventName, ref exitEventHandle))
            {
                _log.InfoFormat(CultureInfo.InvariantCulture, StringLookup.Get(-1875311398), stopDailyTaskEventName);
                return;
            }

            _log.DebugFormat(CultureInfo.InvariantCulture, StringLookup.Get(-1875311280), stopDailyTaskEventName);

            // Either the stop token or the opened exit handle can end the collection early.
            var action = new DataCollectionService(_taskManager, stopEvent);
            action.SetStopWaitHandle(exitEventHandle);

            var status = action.GetStatus(isForced);
            // True also writes health data for a completed collection.
            WriteDailyTaskStatusData(status, true);
        }
        catch (OperationCanceledException ex)
        {
            // On cancellation, a fixed state with the current UTC time is saved, without health
            // data.
            WriteDailyTaskStatusData(new CollectorStatus
            {
                State = StringLookup.Get(-1875310267),
                Time = DateTime.UtcNow
            }, false);

            _log.Info(StringLookup.Get(-1875309356), ex);
        }
        catch (Exception ex)
        {
            _log.Error(StringLookup.Get(-1875311258), ex);

            LogUnexpectedError(ex, true);
        }
        finally
        {
            // Runs on every path; the handle is still null after an early return or a failed open.
            exitEventHandle?.Close();
        }
    }

    private void StartMonitorServicesStatusForced()
    {
        try
        {
            // CancellationToken.None means Stop cannot cancel this inline calculation.
            var status = new DataCollectionService(_taskManager, CancellationToken.None).CalculateStatus();
            WriteDailyTaskStatusData(status, true);
        }
        catch (OperationCanceledException ex)
        {
            // Relies on the default writeHealthData of false.
            WriteDailyTaskStatusData(new CollectorStatus
            {
                State = StringLookup.Get(-1875310267),
                Time = DateTime.UtcNow
            });

            _log.Info(StringLookup.Get(-1875311230), ex);
        }
        catch (Exception ex)
        {
            _log.Error(StringLookup.Get(-1875311193), ex);

            LogUnexpectedError(ex, true);
        }
    }

    private static bool IsEventOpen(String eventName, ref EventWaitHandle eventHandle)
    {
        try
        {
            // OpenExisting throws WaitHandleCannotBeOpenedException when no event has that name;
            // any other exception reaches the caller's catch.
            eventHandle = EventWaitHandle.OpenExisting(eventName);
            return true;
        }
        catch (WaitHandleCannotBeOpenedException)
        {
            return false;
        }
    }

    private void WriteDailyTaskStatusData(CollectorStatus status, bool writeHealthData = false)
    {
        // A status still in a collector state is not saved; saving it would leave the node in the
        // state GetDailyTaskData reads as a pending run.
        if (DailyTaskConfig.IsCollectorNodeName(status.State))
        {
            _log.WarnFormat(StringLookup.Get(-1875311163));
            return;
        }

        DailyTaskConfig.SaveCollectorStatus(status, _instanceId, _configServer, false, writeHealthData);
    }

    private static void ScheduleTask(ITimerTask task, ReferenceCountWrapperCollection<ITimerTask> taskList, ITaskScheduler scheduler)
    {
        if (task == null) throw new ArgumentNullException(StringLookup.Get(-1875312114));
        if (taskList == null) throw new ArgumentNullException(StringLookup.Get(-1875312123));
        if (scheduler == null) throw new ArgumentNullException(StringLookup.Get(-1875312080));

        // The list receives the wrapped task through Get, and the scheduler receives the detached
        // wrapper; the using block then releases the local one.
        using (var wrappedTask = WrappersHelper.CreateResourceWrapper(task))
        {
            taskList.Add(wrappedTask.Get());
            scheduler.Execute(wrappedTask.Detach(), false);
        }
    }

    private static void WaitAndClearScheduledTaskList(ReferenceCountWrapperCollection<ITimerTask> taskList, IEnumerable<ResourceWrapper<ITimerTask>> scheduledTasks, TimeSpan timeout)
    {
        if (taskList == null) throw new ArgumentNullException(StringLookup.Get(-1875312081));

        // Tasks extracted from the scheduler had not started, so they are dropped from the list
        // and not waited for; only the remaining ones are awaited.
        var hashSet = scheduledTasks.Select(t => t.Get()).ToHashSet();

        taskList.RemoveWhere(hashSet.Contains);
        WaitTasksBeCompleted(taskList, timeout);
    }

    #endregion

    #region Auxilliary private methods

    private bool IsSchedulerStarted()
    {
        // Read under the lock because Start and Stop change the field, possibly from other
        // threads.
        return _lock.ExecuteWithLock(() => _subscription != null);
    }

    private void LogUnexpectedError(Exception ex, bool executeDirectly)
    {
        // The health data provider must also implement IDataSetWriter<LogEventInfo>; otherwise the
        // cast throws InvalidCastException.
        HostLogUtils.LogUnexpectedError((IDataSetWriter<LogEventInfo>)_healthDataProvider, ex, executeDirectly);
    }

    #endregion

    #region ConfigServer auxilliary methode

    private void RemoveSubscription(IConfigServerSubscription subscription)
    {
        try
        {
            _subscriptionsMgr.RemoveSubscription(subscription);
        }
        catch (Exception ex)
        {
            // Only core-service-unavailable errors are logged and swallowed; any other error is
            // rethrown to Stop's caller.
            if (!CoreUtils.IsCoreServiceUnavailableError(ex))
            {
                throw;
            }

            _log.Error(StringLookup.Get(-1875311960), ex);
        }
    }
    #endregion ConfigServer auxilliary methode
}
