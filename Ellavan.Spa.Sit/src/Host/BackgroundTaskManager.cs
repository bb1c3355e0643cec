/*
 * Runs the host's background work as tasks on a base task manager, driven by one refresh task that
 * is scheduled at start. After each refresh run the host moves to Starting if configuration was
 * refreshed and to Stopped if not. Entering Starting runs a synchronize task. The first entry from
 * Stopped also switches refresh to the configured period, schedules cache and local storage
 * cleanup and starts the UI facade; falling back to Stopped undoes this and runs the stop task.
 * The synchronize, collect, collect-failed-items and stop tasks all get the same lock policy and
 * per-container maps through their arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.Adapter;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Sit.Deprecated;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Executor;
using Ellavan.Spa.Common.Sit.Task.Manager;
using Ellavan.Spa.Common.Sit.Task.Scheduler;
using Ellavan.Spa.Common.Sit.UI;
using Ellavan.Spa.Sit.Host.CleanCaches;
using Ellavan.Spa.Sit.Host.CleanSessions;
using Ellavan.Spa.Sit.Host.Collect;
using Ellavan.Spa.Sit.Host.CollectFailedItems;
using Ellavan.Spa.Sit.Host.Refresh;
using Ellavan.Spa.Sit.Host.Stop;
using Ellavan.Spa.Sit.Host.Synchronize;

namespace Ellavan.Spa.Sit.Host
{
    internal class BackgroundTaskManager : TaskManager<HostTask, HostTask>, IHostBackgroundTaskManager
    {
        /// <summary>
        /// Refresh period used from start until the first successful refresh and again after any
        /// fall back to Stopped; while in Starting, the configured Timeouts.RefreshPeriod replaces
        /// it.
        /// </summary>
        private static readonly TimeSpan s_refreshPeriod = TimeSpan.FromMinutes(1);

        private static readonly TimeSpan s_finalRestartTimeout = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Handed only to the stop task's arguments, together with the lock policy and the
        /// container manager map.
        /// </summary>
        private static readonly TimeSpan s_lockAcquisitionInterval = TimeSpan.FromSeconds(1);

        private static readonly ILog s_log = LogManager.GetCurrentClassLogger();

        private readonly Tasks _tasks;

        private readonly IProvider<Parameters> _parameters;

        private readonly ITaskExecutor<Guid> _containersTaskExecutor;
        /// <summary>
        /// One lock instance is created per manager and passed to the synchronize, collect,
        /// collect-failed-items and stop arguments, so those tasks all receive the same object.
        /// </summary>
        private readonly ILockPolicy _lockPolicy;
        /// <summary>
        /// Keyed by container id and created empty; it is handed to the synchronize arguments and
        /// read by GetContainerHistoricalSessionUploader.
        /// </summary>
        private readonly IDictionary<Guid, IDatabaseFacade> _containerDatabases;
        /// <summary>
        /// Keyed by container id and created empty; the same dictionary instance is passed to the
        /// synchronize, collect, collect-failed-items and stop arguments.
        /// </summary>
        private readonly IDictionary<Guid, IContainerBackgroundTaskManager> _containerTaskManagers;

        /// <summary>
        /// Changed only through UpdateState, which is called only from the refresh task's
        /// completion callback.
        /// </summary>
        private State _state;

        /// <summary>
        /// The form BackgroundTaskManagerProxy builds it with (lost from the file): the task set,
        /// the parameters and the containers' executor are kept for the tasks; the status the task
        /// registrators write to is the parameters' common status, so the parameters are resolved
        /// here.
        /// </summary>
        public BackgroundTaskManager(Tasks tasks, IProvider<Parameters> parameters, ITaskExecutor<HostTask> taskExecutor,
            ITaskScheduler<HostTask> taskScheduler, ITaskExecutor<Guid> containersTaskExecutor, CancellationToken cancellationToken)
            : this(taskExecutor, taskScheduler, Throw.IfNullElseReturn(parameters, nameof(parameters)).Get().CommonStatus, cancellationToken)
        {
            _tasks = Throw.IfNullElseReturn(tasks, nameof(tasks));
            // Already checked in the chained constructor call; the provider itself is kept, and
            // each later use calls Get() on it rather than reusing the value resolved for the
            // status.
            _parameters = parameters;
            _containersTaskExecutor = Throw.IfNullElseReturn(containersTaskExecutor, nameof(containersTaskExecutor));
        }

        /// <summary>
        /// The status object fills two base parameters. The state starts at Stopped with empty
        /// container maps, so no container work is set up until a refresh reports refreshed
        /// configuration.
        /// </summary>
        public BackgroundTaskManager(ITaskExecutor<HostTask> taskExecutor, ITaskScheduler<HostTask> taskScheduler, ICommonStatus status, CancellationToken cancellationToken)
            : base(
                taskExecutor,
                taskScheduler,
                status,
                status,
                LogManager.GetCurrentClassLogger(),
                cancellationToken)
        {
            _state = State.Stopped;

            _containerDatabases = new Dictionary<Guid, IDatabaseFacade>();
            _containerTaskManagers = new Dictionary<Guid, IContainerBackgroundTaskManager>();

            _lockPolicy = new MonitorResourceLock();
        }

        public void ClearCaches()
        {
            // CleanCaches is only scheduled once the state moves from Stopped to Starting, and it
            // is cancelled again on falling back to Stopped.
            ForceScheduledTask(HostTask.CleanCaches);
        }

        public void CollectSit(string containerName, string itemName)
        {
            // The arguments are built by the lambda when the task runs. The callback logs the
            // counts, the result and each succeeded container id; for example, ids A and B give
            // the last line "Succeeded Containers Ids: A; B;".
            ExecuteTask(
                HostTask.Collect,
                _tasks.Collect,
                () => CreateCollectArguments(containerName, itemName),
                (r, p) =>
                    {
                        Guid lastAffectedContainer = Guid.Empty;
                        StringBuilder text = new StringBuilder($"Collect Sit Executed{Environment.NewLine}Containers Count: {p.Container}{Environment.NewLine}Items Count: {p.Item}{Environment.NewLine}Succeeded: {r}")
                            .AppendLine();

                        text.Append("Succeeded Containers Ids:");

                        foreach (Guid container in p.SucceededContainers)
                        {
                            lastAffectedContainer = container;

                            text
                                .Append(' ')
                                .Append(lastAffectedContainer)
                                .Append(';');
                        }
                        s_log.Info(text.ToString());
                    },
                true);
        }

        public void CollectFailedItems(Guid containerId)
        {
            ExecuteTask(
                HostTask.CollectFailedItems,
                _tasks.CollectFailedItems,
                () => CreateCollectFailedItemsArguments(containerId),
                null,
                true);
        }

        public IHistoricalSessionsUploader GetContainerHistoricalSessionUploader(Guid containerId)
        {
            // The map starts empty, so this returns null for any id until an entry for it is
            // added.
            return _containerDatabases.TryGetValue(containerId, out IDatabaseFacade database) ? database : null;
        }

        public override void Dispose()
        {
            // Disposes the UI facade and the impersonation cache from the parameters before the
            // base manager's own disposal.
            _parameters.Get().StateInTimeUIManagerFacadeProvider.Get().Dispose();
            _parameters.Get().ImpersonationCache.Dispose();

            base.Dispose();
        }

        protected override void StartTaskCore()
        {
            s_log.Info("Background Task Manager start requested...");

            // Refresh is the only task scheduled here. Its callback drives the state: a run that
            // did not refresh configuration moves to Stopped, one that did moves to Starting, and
            // OnStateChanged acts on each move.
            ScheduleTask(
                HostTask.Refresh,
                s_refreshPeriod,
                _tasks.Refresh,
                CreateRefreshArguments,
                (r, p) =>
                    {
                        if (!p.ConfigurationRefreshed)
                        {
                            UpdateState(State.Stopped);
                        }
                        else
                        {
                            UpdateState(State.Starting);
                        }
                    },
                true,
                true,
                false);
        }

        protected override void StopTaskCore(TimeSpan timeout)
        {
            // Cancels all four scheduled tasks, including the two that OnStateChanged schedules,
            // and the collect-failed-items execution before the stop task runs.
            CancelScheduledTask(HostTask.Refresh);
            CancelScheduledTask(HostTask.Synchronize);
            CancelScheduledTask(HostTask.CleanCaches);
            CancelScheduledTask(HostTask.CleanLocalStorage);

            CancelTaskExecution(HostTask.CollectFailedItems);

            ExecuteTask(
                HostTask.Stop,
                _tasks.Stop,
                CreateStopArguments,
                null,
                false);

            s_log.Info("Background Task Manager stopped...");
        }

        private void OnStateChangedInTimeChanged(object sender, EventArgs arg)
        {
            // Asks the UI facade from the parameters to update its display state; the signature
            // fits an EventHandler.
            _parameters.Get().StateInTimeUIManagerFacadeProvider.Get().UpdateDisplayState();
        }

        /// <summary>
        /// The synchronize task's arguments, built when the task runs (the call here had lost them
        /// and handed over only the parameters provider): the host's lock and container maps, and
        /// from the parameters the configuration providers, the factories, the UI facade (told when
        /// a historical session reaches remote storage), the common status (told which items each
        /// container holds) and the display-state refresh.
        /// </summary>
        private Synchronize.Arguments CreateSynchronizeArguments()
        {
            // Resolved once, so every argument here comes from the same Parameters value.
            var parameters = _parameters.Get();
            return new Synchronize.Arguments(_lockPolicy, parameters.LicenseManager,
                parameters.CommonConfigurationProvider, parameters.ContainersConfigurationProvider,
                parameters.StateInTimeUIManagerFacadeProvider.Get(),
                new ActionConsumer<IDictionary<Guid, IEnumerable<Ellavan.Spa.Common.Core.Configurations.HostItemKey>>>(parameters.CommonStatus.SetAvailableContainers),
                _containerDatabases, _containerTaskManagers, parameters.ContainerBackgroundTaskManagerFactory,
                parameters.DatabaseFacadeFactory, parameters.UpdateDisplayState);
        }

        private Refresh.Arguments CreateRefreshArguments()
        {
            return new Refresh.Arguments(_parameters);
        }

        private CleanSessions.Arguments CreateCleanSessionsArguments()
        {
            return new CleanSessions.Arguments(
                _parameters.Get().StateInTimeUIManagerFacadeProvider.Get(),
                _parameters.Get().ContainersConfigurationProvider,
                CreateCollectorSessionsProvider(_parameters.Get().LocalSessionsProvider)
            );
        }

        private Stop.Arguments CreateStopArguments()
        {
            // The same arguments serve StopTaskCore and the fall back to Stopped in
            // OnStateChanged.
            return new Stop.Arguments(s_lockAcquisitionInterval, _lockPolicy, _containerTaskManagers);
        }

        private global::Ellavan.Spa.Sit.Host.CollectFailedItems.Arguments CreateCollectFailedItemsArguments(Guid containerId)
        {
            return new global::Ellavan.Spa.Sit.Host.CollectFailedItems.Arguments(containerId, _lockPolicy, _containerTaskManagers);
        }

        private Collect.Arguments CreateCollectArguments(string containerName, string itemName)
        {
            // Collect receives the same lock instance and container manager map as synchronize and
            // stop.
            return new Collect.Arguments(containerName, itemName, _lockPolicy, _containerTaskManagers);
        }

        private void UpdateState(State value)
        {
            // The old value is kept so that OnStateChanged can tell a first entry from a repeat.
            // Every refresh run calls this, so Starting to Starting and Stopped to Stopped also
            // reach OnStateChanged.
            State oldValue = _state;
            _state = value;

            OnStateChanged(oldValue, value);
        }

        private void OnStateChanged(State oldValue, State newValue)
        {
            // Runs on every Starting update, including the repeat after each successful refresh.
            // The callback marks every item in AllItems as to be processed, and ToDictionary needs
            // those items to be distinct.
            if (newValue == State.Starting)
            {
                ExecuteTask(
                    HostTask.Synchronize,
                    _tasks.Synchronize,
                    CreateSynchronizeArguments,
                    (r, p) => _parameters.Get()
                        .StateInTimeUIManagerFacadeProvider.Get()
                        .SetContainersToProcess(p.AllItems.ToDictionary(g => g, g => true)),
                    true);

                // Only the Stopped to Starting edge sets up the periodic work; repeat updates in
                // Starting skip this block and only synchronize again.
                if (oldValue == State.Stopped)
                {
                    // For example, with Timeouts.RefreshPeriod set to five minutes, refresh runs
                    // every five minutes from here on instead of every minute.
                    SetScheduledTaskPeriod(
                        HostTask.Refresh,
                        GetRefreshPeriod());

                    // Both cleanup periods are read from the configuration at this edge, so a
                    // changed period takes effect on the next Stopped to Starting edge.
                    ScheduleTask(
                        HostTask.CleanCaches,
                        GetCleanCachesPeriod(),
                        _tasks.CleanCaches,
                        () => new CleanCaches.Arguments(
                            _parameters.Get().ImpersonationCache,
                            _parameters.Get().ContainersConfigurationProvider,
                            _parameters.Get().CollectionDataPersistentDictionary),
                        null,
                        true,
                        true,
                        false);

                    ScheduleTask(
                        HostTask.CleanLocalStorage,
                        GetCleanLocalStoragePeriod(),
                        _tasks.CleanSessions,
                        CreateCleanSessionsArguments,
                        null,
                        true,
                        true,
                        false);

                    _parameters.Get().StateInTimeUIManagerFacadeProvider.Get().Start();
                }
            }
            else if (newValue == State.Stopped)
            {
                // Undoes the Starting setup: refresh returns to the one-minute period, both
                // cleanup tasks are cancelled and the UI facade is stopped.
                if (oldValue == State.Starting)
                {
                    SetScheduledTaskPeriod(
                        HostTask.Refresh,
                        s_refreshPeriod);

                    CancelScheduledTask(HostTask.CleanCaches);
                    CancelScheduledTask(HostTask.CleanLocalStorage);

                    _parameters.Get().StateInTimeUIManagerFacadeProvider.Get().Stop();
                }

                // Runs on every Stopped update, including a repeat after each refresh run that did
                // not refresh configuration.
                ExecuteTask(
                    HostTask.Stop,
                    _tasks.Stop,
                    CreateStopArguments,
                    null,
                    false);
            }
        }

        private TimeSpan GetRefreshPeriod()
        {
            // Each period getter resolves the parameters and the common configuration again on
            // every call.
            return _parameters.Get().CommonConfigurationProvider.Get().Timeouts.RefreshPeriod;
        }

        private TimeSpan GetCleanCachesPeriod()
        {
            return _parameters.Get().CommonConfigurationProvider.Get().Timeouts.CleanCachesPeriod;
        }

        private TimeSpan GetCleanLocalStoragePeriod()
        {
            return _parameters.Get().CommonConfigurationProvider.Get().Timeouts.CleanLocalStoragePeriod;
        }

        private static IProvider<ICollectorSessions> CreateCollectorSessionsProvider(IProvider<ICollectorSessionsExtended> innerProvider)
        {
            // Adapts the extended local sessions provider to the ICollectorSessions provider that
            // the clean-sessions arguments take.
            return new CollectorSessionsProviderAdapter(innerProvider);
        }

        /// <summary>
        /// Stopped is the initial state and follows a refresh run without refreshed configuration;
        /// Starting follows a run that refreshed it.
        /// </summary>
        private enum State
        {
            Stopped,
            Starting
        }
    }
}
