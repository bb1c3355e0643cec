/*
 * Periodically turns the status calculator's snapshot into one task state per container and writes
 * each to that container's state storage. The file also provides a tracer that forwards to
 * System.Diagnostics tracing. Start2 launches a background thread that wakes every second and
 * calls Dump once a minute has built up. Stop clears the running flag and dumps one last time.
 * Dump calculates the current status and, under a lock, builds task states whose targets are the
 * container's items that are not Ok. It stores them through storage objects created on first use
 * per container id and then cached.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.ServiceProcess;

using Ellavan.Common.Logger.Client;
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Manager;
using Ellavan.Common.Sit.Service;
using Ellavan.Common.Sit.Status.Calculator;
using Ellavan.Common.Sit.Tracer;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Common.StateProvider;
using Ellavan.SQLA.Sit.Manager;
using Ellavan.SQLA.Helper.CS.Helpers;

internal sealed class StatusPublisher : IDisposable
{
    #region Fields

    private readonly object syncObject = new object();
    /// <summary>
    /// Milliseconds between dumps. The loop sleeps in sleepPeriod steps, so a Stop is noticed
    /// within about one second instead of up to a minute.
    /// </summary>
    private readonly int checkPeriod = 60000;
    private readonly int sleepPeriod = 1000;

    private readonly IStatusCalculator statusCalculator;

    /// <summary>
    /// Volatile, so the worker thread sees the change made by Stop on another thread.
    /// </summary>
    private volatile bool running;

    private StatusState previousStatusState;

    /// <summary>
    /// Storage objects keyed by the container id string, created lazily and guarded by syncObject.
    /// </summary>
    private readonly IDictionary<string, CollectorStateStorage> taskStates = new Dictionary<string, CollectorStateStorage>();

    #endregion

    #region Constructor

    public StatusPublisher(IStatusCalculator statusCalculator)
    {
        this.statusCalculator = statusCalculator;
    }
    #endregion
    #region IDisposable
    public void Dispose()
    {
    }
    #endregion
    #region Public methods

    public void Start2()
    {
        if (this.running)
        {
            return;
        }

        this.running = true;

        // A background thread does not keep the process alive at shutdown. A call made while
        // already running returns above without starting a second thread.
        new Thread(this.DoStatusWork){IsBackground = true, Name = "Statuser"}.Start();
    }

    public void Stop()
    {
        if (false == this.running)
        {
            return;
        }

        this.running = false;

        // This final dump runs on the caller's thread and may overlap the worker's last pass; the
        // lock in Dump serializes their updates.
        this.Dump();
    }

    #endregion

    #region Private methods

    private void DoStatusWork()
    {
        // Starting the counter at checkPeriod makes the first pass dump at once. After that, 60
        // sleeps of 1000 ms bring it back to 60000 for the next dump.
        int i = this.checkPeriod;

        while (true == this.running)
        {
            if (i >= this.checkPeriod)
            {
                i = 0;

                this.Dump();
            }

            Thread.Sleep(this.sleepPeriod);

            i += this.sleepPeriod;
        }
    }

    private void Dump()
    {
        try
        {
            // The status is calculated outside the lock. Any exception from calculation or storage
            // is traced, and the loop keeps going.
            StatusState currentStatusState = this.statusCalculator.CalculateCurrentStatus();

            lock (this.syncObject)
            {
                this.UpdateStates(currentStatusState);

                Logger.Debug("Updated following statuses : " + GetStatusStateString(currentStatusState));
            }

        }
        catch (Exception exception)
        {
            Trace.TraceError(string.Format("Dumping states failed {0}", exception));
        }
    }

    /// <summary>
    /// Returns current when there is no previous state. Otherwise it keeps only entries that are
    /// new or whose level changed. Example: old containers {A:OK} and current {A:Warning, B:OK}
    /// merge to {A:Warning, B:OK}. The same inputs with A unchanged merge to {B:OK}.
    /// </summary>
    private StatusState MergeSates(StatusState old, StatusState current)
    {
        StatusState merged;

        if (null == old)
        {
            merged = current;
        }
        else
        {
            merged = new StatusState(new Dictionary<ContainerKey, StatusLevel>(), new Dictionary<ItemKey, StatusLevel>());

            UpdateStateForFolOmSqlaSit(old.ContainersStatusesLevels, current.ContainersStatusesLevels, merged.ContainersStatusesLevels);
            UpdateStateForFolOmSqlaSit(old.ItemsStatusesLevels, current.ItemsStatusesLevels, merged.ItemsStatusesLevels);
            // An item can be kept while its container's level did not change. Its container is
            // then re-added from the current state, or as OK when absent, so every kept item has
            // its container present.
            foreach (ItemKey itemKey in merged.ItemsStatusesLevels.Keys)
            {
                var containerKey = itemKey.Container;
                if (false == merged.ContainersStatusesLevels.ContainsKey(containerKey))
                {
                    if (current.ContainersStatusesLevels.ContainsKey(containerKey))
                    {
                        merged.ContainersStatusesLevels.Add(containerKey, current.ContainersStatusesLevels[containerKey]);
                    }
                    else
                    {
                        merged.ContainersStatusesLevels.Add(containerKey, StatusLevel.OK);
                        Logger.TraceWarning(string.Format("Container key [{0}] of the item key is not in the current states, we set it to OK", containerKey.Id));
                    }
                }
            }
        }
        Logger.Debug("Previous status");
        Logger.Debug("Previous : " + GetStatusStateString(old));
        Logger.Debug("Current : " + GetStatusStateString(current));
        Logger.Debug("Current + Previous : " + GetStatusStateString(merged));

        return merged;
    }

    /// <summary>
    /// The task level comes from the container's level alone. Items of that container become
    /// targets only when their combined level is not Ok. Example: a Warning container with items X
    /// at OK and Y at Error gives a Warning task with targets X (Warning) and Y (Error). Items are
    /// scanned once per container.
    /// </summary>
    private void UpdateStates(StatusState statusState)
    {
        foreach (var currentContainerState in statusState.ContainersStatusesLevels)
        {
            Guid containerId =  currentContainerState.Key.Id;

            TaskState taskState = new TaskState
            {
                TaskId = TaskMonitorIds.TaskProcessing,
                State  = this.GetState(currentContainerState.Value, StatusLevel.OK)
            };

            foreach (var currentItemState in statusState.ItemsStatusesLevels)
            {
                if (containerId == (currentItemState.Key.Container.Id))
                {
                    State state = this.GetState(currentContainerState.Value, currentItemState.Value);

                    if (state != State.Ok)
                    {
                        TargetState targetState = new TargetState
                        {
                            Name = currentItemState.Key.Name,
                            State = state
                        };
                        taskState.Targets.Add(targetState);
                    }
                }
            }
            // Each container's task state goes to its own storage under the same task-processing
            // id.
            this.GetStorage(containerId.ToString()).UpdateState(TaskMonitorIds.TaskProcessing, taskState);
            Logger.Debug(string.Format("Service {0} has received following state : {1}", containerId, GetStatusStateString(taskState)));
        }
    }

    /// <summary>
    /// Dump already holds this same lock when it gets here. C# monitors are re-entrant, so the
    /// nested lock does not block. The storage path combines the short-term archive settings with
    /// the container id.
    /// </summary>
    private CollectorStateStorage GetStorage(string containerId)
    {
        lock (this.syncObject)
        {
            if (false == this.taskStates.ContainsKey(containerId))
            {
                CollectorStateStorage resourceStorage = new CollectorStateStorage(
                    Ellavan.SQLA.Helper.CS.Helpers.ConfigurationHelper.GetCommonPath(Ellavan.SQLA.Helper.CS.Configuration.ShortTermArchive.GetShortTermArchiveSettings(), containerId), containerId);

                this.taskStates.Add(containerId, resourceStorage);
            }

            return this.taskStates[containerId];
        }
    }


    /// <summary>
    /// Adds to result each current entry whose key is absent from old or whose level differs; keys
    /// found only in old are dropped. Adding throws on a key that is already there, so result must
    /// start empty.
    /// </summary>
    private void UpdateStateForFolOmSqlaSit<T>(IDictionary<T, StatusLevel> oldDictionary, IDictionary<T, StatusLevel> currentDictionary, IDictionary<T, StatusLevel> result)
    {
        foreach (var current in currentDictionary)
        {
            if (false == oldDictionary.ContainsKey(current.Key))
            {
                result.Add(current.Key, current.Value);
                continue;
            }

            if (oldDictionary[current.Key] != currentDictionary[current.Key])
            {
                result.Add(current.Key, current.Value);
            }
        }
    }

    /// <summary>
    /// Error on either side wins, then Warning on either side; any other pair gives Ok. Example:
    /// (Warning, Error) gives Error, and (OK, Warning) gives Warning.
    /// </summary>
    private State GetState(StatusLevel containerStatusLevel, StatusLevel itemStatusLevel )
    {
        StatusLevel containerState = containerStatusLevel;

        if (StatusLevel.Error == containerState)
        {
            return State.Error;
        }
        if (StatusLevel.Error == itemStatusLevel)
        {
            return State.Error;
        }

        if ((StatusLevel.Warning == containerState) || (StatusLevel.Warning == itemStatusLevel))
        {
            return State.Warning;
        }

        return State.Ok;
    }

    /// <summary>
    /// Null yields "None", so a missing previous state can be logged without a null check.
    /// </summary>
    private static string GetStatusStateString(StatusState statusState)
    {
        if (null == statusState)
        {
            return "None";
        }

        StringBuilder stringBuilder = new StringBuilder("Container : Status level");
        stringBuilder.AppendLine();

        foreach (var containerStatusLevel in statusState.ContainersStatusesLevels)
        {
            stringBuilder.AppendLine(string.Format("{0} : {1}", containerStatusLevel.Key.Id, containerStatusLevel.Value));
        }

        foreach (var containerStatusLevel in statusState.ItemsStatusesLevels)
        {
            stringBuilder.AppendLine(string.Format("{0} : {1} : {2}", containerStatusLevel.Key.Container.Id, containerStatusLevel.Key.Name, containerStatusLevel.Value));
        }

        return stringBuilder.ToString();
    }

    private static string GetStatusStateString(TaskState taskState)
    {
        if (null == taskState)
        {
            return "None";
        }

        StringBuilder stringBuilder = new StringBuilder("Task : Status level");
        stringBuilder.AppendLine();

        stringBuilder.AppendLine(string.Format("{0} : {1}", taskState.TaskId, taskState.State));

        foreach (var containerStatusLevel in taskState.Targets)
        {
            stringBuilder.AppendLine(string.Format("{0} : {1}", containerStatusLevel.Name, containerStatusLevel.State));
        }

        return stringBuilder.ToString();
    }
    #endregion
}

/// <summary>
/// Adapts the tracer interface to System.Diagnostics.Trace, mapping error, warning and info to the
/// matching trace calls and discarding debug messages.
/// </summary>
internal sealed class DefaultTracer : ITracer
{
    private readonly static DefaultTracer instance = new DefaultTracer();

    #region Constructors

    private DefaultTracer() { }

    #endregion

    #region Public methods

    public DefaultTracer GetInstance()
    {
        return instance;
    }

    public void Error(string msg)
    {
        Trace.TraceError(msg);
    }

    public void Warning(string msg)
    {
        Trace.TraceWarning(msg);
    }

    public void Info(string msg)
    {
        Trace.TraceInformation(msg);
    }

    public void Debug(string msg)
    {
    }

    #endregion
}
