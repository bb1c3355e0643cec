/*
 * Runs the background container work for one container. It builds a SIT service manager for the
 * container, passes configuration to it, and schedules a periodic snapshot-check task while
 * state-in-time is enabled. On each configuration pass the base class calls
 * StartOrProcessOrdinalCustomTasks and StopUnnecessaryOrdinalCustomTasks. Together they keep
 * scheduledOrdinalCustomTaskContexts, the shared record of scheduled contexts, matched to the
 * contexts wanted for the current configuration. Service-manager events drive follow-up work: a
 * finished collection forces a snapshot check, available snapshots are uploaded, and collect
 * status levels are written to the item status. The argument factories give the collect,
 * failed-item, single-item and snapshot tasks the same service-manager instance.
 */
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.EntityProvider;
using Ellavan.Spa.Common.Logs;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Collect;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Executor;
using Ellavan.Spa.Common.Sit.Task.Scheduler;
using Ellavan.Spa.Common.Sit.Task.Status;
using Ellavan.Spa.Common.Wrappers;
using Ellavan.Spa.Core.Configurations.Interfaces;
using Ellavan.Spa.Services.Interfaces;
using CommonConfiguration = Ellavan.Spa.Common.Sit.Config.CommonConfiguration;
using Ellavan.Spa.Sit.CollectUsageStatistics;
using Ellavan.Spa.Sit.Container.CheckSnapshots;
using Ellavan.Spa.Sit.Container.CollectFailedItems;
using Ellavan.Spa.Sit.Container.Synchronize;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Ellavan.Spa.Sit.Container.SitServiceManager;

namespace Ellavan.Spa.Sit.Container
{
    /// <summary>
    /// Represents a task manager that executes container-related tasks in the background.
    /// </summary>
    internal sealed class BackgroundTaskManager : ContainerTaskManager
    {
        #region internal types
        /// <summary>
        /// Adds what the SIT service manager is built from: a host configuration source and a
        /// factory for the state-in-time service. It also adds the statistics manager that is
        /// updated while usage statistics are enabled.
        /// </summary>
        public interface IParameters : ContainerTaskManager.IParameters
        {
            IHostConfigurationManager<HostItemKey, Core.Configurations.SpaServiceConfiguration> HostConfigurationManager { get; }

            IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> StateInTimeServiceFactory { get; }

            ICollectStatisticsManager CollectStatisticsManager { get; }
        }

        /// <summary>
        /// Adds the snapshot-check task, which is scheduled under Context.CheckSnapshots while
        /// state-in-time is enabled.
        /// </summary>
        public interface ITasks : ContainerTaskManager.ITasks
        {
            ITask<CheckSnapshots.Arguments, EmptyReport> CheckCollectedSnapshots { get; }
        }
        #endregion internal types

        #region fields

        private readonly ITasks tasks;
        private readonly IParameters parameters;
        /// <summary>
        /// Created once in the constructor. Every argument factory below passes this same instance
        /// on, so the tasks and the event handlers share its state.
        /// </summary>
        private readonly ISitServiceManager sitServiceManager;
        /// <summary>
        /// Records the contexts this manager has scheduled. Membership decides whether a
        /// configuration pass schedules a context anew or only updates its period, and a context is
        /// removed again when it is stopped.
        /// </summary>
        private readonly LockableHashSetWrapper<Context> scheduledOrdinalCustomTaskContexts;

        #endregion

        #region construction

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundTaskManager" /> class.
        /// </summary>
        /// <param name="container">The context, for what is a task manager to be initialized</param>
        /// <param name="tasks">The collection of all tasks</param>
        /// <param name="parameters">The parameters needed for initialization</param>
        /// <param name="sitTaskExecutor">The SIT task executor</param>
        /// <param name="containerTaskExecutor">The container task executor</param>
        /// <param name="taskScheduler">The scheduler for tasks</param>
        public BackgroundTaskManager(
            Guid container,
            ITasks tasks,
            IParameters parameters,
            ITaskExecutor<HostItemKey> sitTaskExecutor,
            ITaskExecutor<Context> containerTaskExecutor,
            ITaskScheduler<Context> taskScheduler,
            CancellationToken cancellationToken)
            : base(container, false, tasks, parameters, sitTaskExecutor, containerTaskExecutor, taskScheduler, MakeLogger(container), cancellationToken)
        {
            this.tasks = tasks;
            this.parameters = parameters;
            scheduledOrdinalCustomTaskContexts = new LockableHashSetWrapper<Context>();

            // Refresh runs before Get so the first flag value reflects the current setting.
            // HandleConfigurationCustom repeats the same pair whenever the flag changes.
            parameters.IsRiskAssessmentEnabledProvider.Refresh();
            isRiskAssessmentEnabled = parameters.IsRiskAssessmentEnabledProvider.Get();

            // The logger here is the container-prefixed one that MakeLogger built for the base
            // constructor.
            sitServiceManager = new SitServiceManager.SitServiceManager(container, parameters.HostConfigurationManager, parameters.StateInTimeServiceFactory, logger);
            // Handlers are attached once here and detached in Dispose.
            RegisterSitServiceManagerEventHandlers();
        }

        public override void Dispose()
        {
            // Handlers are detached before the base disposal runs, so service-manager events
            // raised after this point no longer reach this instance.
            UnregisterSitServiceManagerEventHandlers();
            base.Dispose();
        }
        #endregion construction

        #region base class overriding

        /// <summary>
        /// A context that is already tracked only has its period refreshed, and a new one is
        /// scheduled. Example with state-in-time on: the first pass finds CheckSnapshots untracked,
        /// schedules it and tracks it. Later passes find it tracked and reapply
        /// CheckAvailableSnapshotsPeriod. With state-in-time off the wanted set is empty and
        /// nothing happens.
        /// </summary>
        protected override void StartOrProcessOrdinalCustomTasks(CommonConfiguration commonConfiguration, ContainerConfiguration containerConfiguration)
        {
            foreach (var taskContext in GetOrdinalCustomTaskContexts(containerConfiguration.IsStateInTimeEnabled()))
            {
                if (scheduledOrdinalCustomTaskContexts.Contains(taskContext))
                {
                    ProcessScheduledOrdinalCustomTask(taskContext, containerConfiguration);
                    continue;
                }

                StartScheduledOrdinalCustomTask(taskContext, containerConfiguration, commonConfiguration);
            }
        }

        private void StartScheduledOrdinalCustomTask(Context taskContext, ContainerConfiguration containerConfiguration, CommonConfiguration commonConfiguration)
        {
            // An unknown context returns before the Add below, so only contexts that were actually
            // scheduled are tracked.
            switch (taskContext)
            {
                case Context.CheckSnapshots:
                    // CreateCheckSnapshotsArguments is passed as a method group, not as a built
                    // value. Each set of arguments is therefore made from the container key and
                    // the shared service manager when the scheduler asks for it.
                    ScheduleTask(
                        Context.CheckSnapshots,
                        containerConfiguration.TimeoutsSettings.CheckAvailableSnapshotsPeriod,
                        tasks.CheckCollectedSnapshots,
                        CreateCheckSnapshotsArguments);
                    break;

                default:
                    return;
            }

            scheduledOrdinalCustomTaskContexts.Add(taskContext);
        }

        private void ProcessScheduledOrdinalCustomTask(Context taskContext, ContainerConfiguration containerConfiguration)
        {
            switch (taskContext)
            {
                case Context.CheckSnapshots:
                    // A changed period in the configuration is applied to the existing schedule
                    // without cancelling it and scheduling it again.
                    SetScheduledTaskPeriod(Context.CheckSnapshots, containerConfiguration.TimeoutsSettings.CheckAvailableSnapshotsPeriod);
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Called for tracked contexts that are no longer wanted. The task is cancelled first and
        /// then dropped from the tracking set, so a later pass that wants the context again will
        /// schedule it fresh.
        /// </summary>
        private void StopScheduledOrdinalCustomTask(Context taskContext)
        {
            switch (taskContext)
            {
                case Context.CheckSnapshots:
                    CancelTaskIfScheduled(taskContext);
                    scheduledOrdinalCustomTaskContexts.Remove(taskContext);
                    return;

                default:
                    // An unknown context is only logged; it stays in the tracking set and its task
                    // is not cancelled.
                    logger.Error($"The specified container task context is unknown: {taskContext}.");
                    return;
            }
        }

        /// <summary>
        /// The SIT service manager's item workers are stopped first: their threads run until
        /// stopped. The loop walks the wrapper's Get() result while Remove is called on the same
        /// wrapper. Each context is removed from the tracking set before its task is cancelled.
        /// </summary>
        protected override void StopAllScheduledOrdinalCustomTasks()
        {
            sitServiceManager.Stop();
            foreach (Context taskContext in scheduledOrdinalCustomTaskContexts.Get())
            {
                scheduledOrdinalCustomTaskContexts.Remove(taskContext);
                logger.Debug($"Stopped background container task: {taskContext}");
                CancelTaskIfScheduled(taskContext);
            }
        }

        /// <summary>
        /// Compares the tracked contexts with the contexts wanted for the current state-in-time
        /// flag and stops the difference. Example: when state-in-time is turned off, the wanted set
        /// is empty, so a tracked CheckSnapshots is cancelled and removed.
        /// </summary>
        protected override void StopUnnecessaryOrdinalCustomTasks(bool isStateInTimeEnabled, bool isRiskAssessmentAndActivityRecordsAlertingMutuallyExclusive)
        {
            var taskContextsToRun = GetOrdinalCustomTaskContexts(isStateInTimeEnabled);
            scheduledOrdinalCustomTaskContexts.Get()
                                              .Where(x => !taskContextsToRun.Contains(x))
                                              .ForEach(StopScheduledOrdinalCustomTask);
        }

        protected override void HandleConfigurationCustom(bool isRiskAssessmentEnabledChanged, bool isStateInTimeEnabledChanged,
            CommonConfiguration commonConfiguration, ContainerConfiguration containerConfiguration)
        {
            // When the risk-assessment flag changes, the cached flag is reloaded and the container
            // configuration is pushed to the SIT service manager. In the shown code, this branch
            // is the only place the service manager's configuration is updated.
            if (isRiskAssessmentEnabledChanged)
            {
                parameters.IsRiskAssessmentEnabledProvider.Refresh();
                isRiskAssessmentEnabled = parameters.IsRiskAssessmentEnabledProvider.Get();

                UpdateSitServiceManagerConfiguration(containerConfiguration);
            }

            // This check is independent of the flag above, so the statistics manager is updated on
            // every call while usage statistics are enabled.
            if (commonConfiguration.UsageStatisticsConfiguration.Enabled)
            {
                // The item keys of the container configuration become the list of items for
                // statistics. The call uses the manager's own cancellation token.
                parameters.CollectStatisticsManager.UpdateConfiguration(containerConfiguration.ItemConfigurationMap.Keys.ToList(), CancellationToken);
            }
        }

        private void UpdateSitServiceManagerConfiguration(ContainerConfiguration containerConfiguration)
        {
            // The service manager receives the status registrator of the Synchronize context
            // together with the configuration.
            sitServiceManager.UpdateConfiguration(containerConfiguration, GetStatusRegistrator(Context.Synchronize));
        }

        /// <summary>
        /// Builds the set of contexts that should be running. State-in-time on gives
        /// {CheckSnapshots}, and off gives an empty set, which callers treat as "stop everything
        /// tracked".
        /// </summary>
        private HashSet<Context> GetOrdinalCustomTaskContexts(bool isStateInTimeEnabled)
        {
            var contexts = new HashSet<Context>();

            if (isStateInTimeEnabled)
            {
                contexts.Add(Context.CheckSnapshots);
            }

            return contexts;
        }
        #endregion base class overriding

        #region private methods

        /// <summary>
        /// Hands over the providers and the statistics manager, not configuration values, so the
        /// task reads configuration through those providers.
        /// </summary>
        protected override Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics.Arguments GetCollectUsageStatisticsArguments()
        {
            return new CollectUsageStatistics.Arguments(container,
                                                          parameters.CommonConfigurationProvider,
                                                          parameters.ContainerConfigurationProvider,
                                                          parameters.CollectStatisticsManager);
        }

        /// <summary>
        /// Each single-item collect targets one item instance key and runs through the shared
        /// service manager.
        /// </summary>
        protected override Ellavan.Spa.Common.Sit.Task.Container.CollectItem.Arguments GetStartCollectItemArguments(string itemInstanceKey) => new CollectItem.Arguments(
            container: container,
            sitItemInstanceKey: itemInstanceKey,
            sitServiceManager: sitServiceManager);

        protected override Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems.Arguments GetStartCollectFailedItemsArguments() => new CollectFailedItems.Arguments(
            container: container,
            sitServiceManager: sitServiceManager);

        /// <summary>
        /// Uses lastCollectSettings, the collect settings last stored by the base class, together
        /// with the collection data storage.
        /// </summary>
        protected override Ellavan.Spa.Common.Sit.Task.Container.Collect.Arguments GetStartCollectArguments() => new Collect.Arguments(
            container: container,
            settings: lastCollectSettings,
            collectionDataStorage: parameters.CollectionDataStorage,
            sitServiceManager: sitServiceManager);

        /// <summary>
        /// Gives the synchronize task this manager's HandleConfiguration as its configuration
        /// handler, along with both configuration providers.
        /// </summary>
        protected override Ellavan.Spa.Common.Sit.Task.Container.Synchronize.Arguments GetSynchronizeArguments() => new Synchronize.Arguments(
            container: container,
            configurationHandler: HandleConfiguration,
            containerConfigurationProvider: parameters.ContainerConfigurationProvider,
            commonConfigurationProvider: parameters.CommonConfigurationProvider);

        /// <summary>
        /// Called by the scheduler through the delegate passed in StartScheduledOrdinalCustomTask.
        /// </summary>
        private CheckSnapshots.Arguments CreateCheckSnapshotsArguments() => new CheckSnapshots.Arguments(container, sitServiceManager);

        /// <summary>
        /// Subscribes the same eight handlers that UnregisterSitServiceManagerEventHandlers
        /// removes. Any handler added here must also be removed there.
        /// </summary>
        private void RegisterSitServiceManagerEventHandlers()
        {
            sitServiceManager.CollectStartedOnItem += sitServiceManager_CollectStartedOnItem;
            sitServiceManager.CollectFailedOnItem += sitServiceManager_CollectFailedOnItem;
            sitServiceManager.CollectCancelledOnItem += sitServiceManager_CollectCancelledOnItem;
            sitServiceManager.CollectFinishedOnItem += sitServiceManager_CollectFinishedOnItem;
            sitServiceManager.ItemAdded += sitServiceManager_ItemAdded;
            sitServiceManager.ItemRemoved += sitServiceManager_ItemRemoved;
            sitServiceManager.SnapshotsAvailable += sitServiceManager_SnapshotsAvailable;
            sitServiceManager.CollectStatusLevelChangedOnItem += sitServiceManager_CollectStatusLevelChangedOnItem;
        }

        private void UnregisterSitServiceManagerEventHandlers()
        {
            sitServiceManager.CollectStartedOnItem -= sitServiceManager_CollectStartedOnItem;
            sitServiceManager.CollectFailedOnItem -= sitServiceManager_CollectFailedOnItem;
            sitServiceManager.CollectCancelledOnItem -= sitServiceManager_CollectCancelledOnItem;
            sitServiceManager.CollectFinishedOnItem -= sitServiceManager_CollectFinishedOnItem;
            sitServiceManager.SnapshotsAvailable -= sitServiceManager_SnapshotsAvailable;
            sitServiceManager.CollectStatusLevelChangedOnItem -= sitServiceManager_CollectStatusLevelChangedOnItem;
            sitServiceManager.ItemAdded -= sitServiceManager_ItemAdded;
            sitServiceManager.ItemRemoved -= sitServiceManager_ItemRemoved;
        }

        private void sitServiceManager_CollectFinishedOnItem(object sender, HostItemKeyEventArgs e)
        {
            logger.Debug("Handling the CollectFinishedOnItem event from SIT, who = " + e.InstanceKey);
            // A finished collection on an item forces the snapshot check right away instead of
            // waiting for the next period.
            ForceScheduledTask(Context.CheckSnapshots);
        }

        private void sitServiceManager_CollectCancelledOnItem(object sender, HostItemKeyEventArgs e)
        {
            logger.Debug("Handling the CollectCancelledOnItem event from SIT, who = " + e.InstanceKey);
        }

        private void sitServiceManager_CollectFailedOnItem(object sender, HostItemKeyEventArgs e)
        {
            logger.Debug("Handling the CollectFailedOnItem event from SIT, who = " + e.InstanceKey);
        }

        private void sitServiceManager_CollectStartedOnItem(object sender, HostItemKeyEventArgs e)
        {
            logger.Debug("Handling the CollectStartedOnItem event from SIT, who = " + e.InstanceKey);
        }

        private void sitServiceManager_ItemRemoved(object sender, HostItemKeyEventArgs e)
        {
            logger.Debug("Handling the ItemRemoved event from SIT, who = " + e.InstanceKey);
        }

        private void sitServiceManager_ItemAdded(object sender, HostItemKeyEventArgs e)
        {
            logger.Debug("Handling the ItemAdded event from SIT, who = " + e.InstanceKey);
        }

        /// <summary>
        /// Logs the item key and each snapshot on its own line, then hands the item's snapshots,
        /// with the local sessions provider, to the base upload routine.
        /// </summary>
        private void sitServiceManager_SnapshotsAvailable(object sender, HostItemSnapshotEventArgs e)
        {
            logger.Debug($"Handling the SnapshotsAvailable event from SIT, who = {e.InstanceKey}." + Environment.NewLine + String.Join(Environment.NewLine, e.Snapshots.ToArray()));
            ExecuteUploadSnapshotsToZeroSession(e.InstanceKey, e.Snapshots, parameters.SitLocalSessionsProvider);
        }

        /// <summary>
        /// Writes the reported level into the common item status. The Collect context name serves
        /// as the message, so repeated reports for the same item update one entry. Example: Warn
        /// maps to Level.Warning and calls AddWarning("Collect"), while Info maps to Level.None and
        /// clears that entry. Any exception, including one from GetLevel, is caught and logged, so
        /// it does not propagate into the code that raised the event.
        /// </summary>
        private void sitServiceManager_CollectStatusLevelChangedOnItem(object sender, HostItemCollectStatusLevelEventArgs e)
        {
            try
            {
                logger.Debug(String.Format("Handling the {0} event from SIT, who = {1}, level = {2}", nameof(sitServiceManager_CollectStatusLevelChangedOnItem), e.InstanceKey.ToString(), e.CollectStatusLevel));
                Context taskContext = Context.Collect;
                string message = taskContext.ToString();
                Level level = GetLevel(e.CollectStatusLevel);
                switch (level)
                {
                    case Level.None:
                        parameters.CommonStatus.GetItemStatus(e.InstanceKey).Clear(message);
                        break;

                    case Level.Warning:
                        parameters.CommonStatus.GetItemStatus(e.InstanceKey).AddWarning(message);
                        break;

                    case Level.Error:
                        parameters.CommonStatus.GetItemStatus(e.InstanceKey).AddError(message);
                        break;

                    // Level.Unknown leaves the item status unchanged.
                    case Level.Unknown:
                        break;

                    default:
                        throw new ArgumentException($"Unknown {nameof(Level)} value - {level}");
                }
            }
            catch (Exception ex)
            {
                logger.Error(String.Format("Handling the {0} event failed. {1}", nameof(sitServiceManager_CollectStatusLevelChangedOnItem), ex));
            }
        }

        /// <summary>
        /// Every message goes through a decorator that prefixes the container key. Example:
        /// "Started" becomes "[&lt;container guid&gt;] Started".
        /// </summary>
        private static ILog MakeLogger(Guid containerInstanceKey)
        {
            return new LogMessageDecorator(LogManager.GetCurrentClassLogger(),
                                                            infoMessage => String.Format("[{0}] {1}",
                                                                                         containerInstanceKey,
                                                                                         infoMessage));
        }

        /// <summary>
        /// Off, Stop, Trace and Info map to None, which clears the status entry. Warn maps to
        /// Warning, and Error and Fatal map to Error. Any other value throws ArgumentException,
        /// which the status handler catches and logs.
        /// </summary>
        private static Level GetLevel(LogEventLevel eventLevel)
        {
            switch (eventLevel)
            {
                case LogEventLevel.Off:
                case LogEventLevel.Stop:
                case LogEventLevel.Trace:
                    return Level.None;
                case LogEventLevel.Info:
                    return Level.None;
                case LogEventLevel.Warn:
                    return Level.Warning;
                case LogEventLevel.Error:
                case LogEventLevel.Fatal:
                    return Level.Error;
                default:
                    throw new ArgumentException($"Unknown CollectStatusLevel value - {eventLevel}", nameof(eventLevel));
            }
        }
        #endregion private methods
    }
}
