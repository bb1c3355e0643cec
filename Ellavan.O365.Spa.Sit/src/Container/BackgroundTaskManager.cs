/*
 * Runs the container-level custom work on top of ContainerTaskManager. On each configuration pass
 * it works out which task contexts the current flags call for. It starts the contexts that are not
 * yet running, updates the periods of those already running and cancels the rest, tracking them in
 * currentlyRunningTasks. Collect-finished events from the container collect manager trigger upload
 * and report tasks right away for the collected item. The data classification receiver is
 * configured from host item configurations through callbacks handed to the CollectIxdevoData task
 * and the object classifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.DataClassification.Configuration;
using Ellavan.O365.Spa.Sit.Collect.Manager;
using Ellavan.O365.Spa.Sit.Container.Collect;
using Ellavan.O365.Spa.Sit.DataClassification;
using Ellavan.O365.Spa.Sit.Status;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Logs;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Collect;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Config.Provider;
using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Sit.Database.Bulk;
using Ellavan.Spa.Common.Sit.Deprecated;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Container.Collect;
using Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems;
using Ellavan.Spa.Common.Sit.Task.Container.CollectItem;
using Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics;
using Ellavan.Spa.Common.Sit.Task.Container.RemoveFromZeroSession;
using Ellavan.Spa.Common.Sit.Task.Container.Synchronize;
using Ellavan.Spa.Common.Sit.Task.Executor;
using Ellavan.Spa.Common.Sit.Task.Scheduler;
using Ellavan.Spa.Common.Sit.Task.Status;
using Ellavan.Spa.Common.Sit.Task.Upload;
using Ellavan.Spa.Common.Wrappers;
using Ellavan.O365.Spa.Sit.Container.ClearAic;
using Ellavan.O365.Spa.Sit.Container.RemoveFromAicSession;
using Ellavan.O365.Spa.Sit.Container.ClearCaches;
using Ellavan.O365.Spa.Sit.Container.ClearSessions;
using Ellavan.O365.Spa.Sit.Container.UploadToAic;
using Ellavan.O365.Spa.DataClassification;
using Ellavan.O365.Spa.DcLib;
using Ellavan.O365.Spa.DcLib.Storage;
using Ellavan.O365.Spa.Sit.Container.CreateTeamsReport;
using Ellavan.O365.Spa.Sit.Container.CollectAic;
using Ellavan.O365.Spa.Sit.Container.CollectIxdevoData;
using HostConfigurationHelper = Ellavan.O365.Spa.Core.Configurations.HostConfigurationHelper;

namespace Ellavan.O365.Spa.Sit.Container
{
	internal sealed partial class BackgroundTaskManager : ContainerTaskManager
	{
		/// <summary>
		/// Kept in the typed ITasks form so the container-specific tasks can be reached alongside
		/// the base ones.
		/// </summary>
		private readonly ITasks tasks;

		private readonly ISpoParameters spoParameters;

		/// <summary>
		/// Contexts that StartScheduledTask has scheduled and that have not been stopped since;
		/// membership decides whether a configuration pass updates a context or starts it.
		/// </summary>
		private readonly LockableHashSetWrapper<Context> currentlyRunningTasks;

		/// <summary>
		/// Context groups combined by GetCommonContexts. CommonTasks and TeamsTasks need
		/// state-in-time enabled; CommonSpoTasks needs Aic enabled and is left out when isForTeams
		/// is set.
		/// </summary>
		private static readonly HashSet<Context> CommonTasks;

		private static readonly HashSet<Context> TeamsTasks;

		private static readonly HashSet<Context> CommonSpoTasks;

		/// <summary>
		/// Passes ProductInfo.isForTeams and a container-prefixed log to the base. CreateLog is
		/// static because a base constructor initializer cannot call instance members.
		/// </summary>
		public BackgroundTaskManager(
			Guid containerId,
			ITasks tasks,
			ISpoParameters parameters,
			ITaskExecutor<HostItemKey> itemTaskExecutor,
			ITaskExecutor<Context> taskExecutor,
			ITaskScheduler<Context> scheduler,
			CancellationToken cancellationToken)
			: base(containerId, ProductInfo.isForTeams, tasks, parameters, itemTaskExecutor, taskExecutor, scheduler, CreateLog(containerId), cancellationToken)
		{
			this.tasks = tasks;
			spoParameters = parameters;
			currentlyRunningTasks = new LockableHashSetWrapper<Context>();
		}

		static BackgroundTaskManager()
		{
			CommonTasks = new HashSet<Context>
			{
				Context.ClearCaches,
				Context.ClearSessions
			};
			TeamsTasks = new HashSet<Context>
			{
				Context.RemoveFromZeroSession,
				Context.UpdateIxdevoDataContinuous
			};
			CommonSpoTasks = new HashSet<Context>
			{
				Context.CollectAic,
				Context.RemoveFromAicSession,
				Context.UploadToAicDb
			};
		}

		/// <summary>
		/// The facade is started before the handlers are attached, because
		/// OnZeroOrHistoricalSessionUploaded calls into it. It then gets an empty container map,
		/// which StartScheduledTask later replaces with a map containing this container.
		/// </summary>
		protected override void StartTaskCore()
		{
			base.StartTaskCore();
			spoParameters.StateInTimeUIManagerFacadeProvider.Get().Start();
			spoParameters.ContainerCollectManager.CollectFinishedOnItem += OnCollectFinishedOnItem;
			spoParameters.ContainerCollectManager.CollectAicFinishedOnItem += OnCollectAicFinishedOnItem;
			OnZeroSessionUploadedToDatabase += OnZeroOrHistoricalSessionUploaded;
			OnHistoricalSessionUploadedOnRemoteStorage += OnZeroOrHistoricalSessionUploaded;
			spoParameters.StateInTimeUIManagerFacadeProvider.Get().SetContainersToProcess(new Dictionary<Guid, bool>());
		}

		/// <summary>
		/// Detaches every handler that StartTaskCore attached before stopping the facade. Only then
		/// does the base stop, with its wait of timeToWaitRunningTasks for running tasks.
		/// </summary>
		protected override void StopTaskCore(TimeSpan timeToWaitRunningTasks)
		{
			OnZeroSessionUploadedToDatabase -= OnZeroOrHistoricalSessionUploaded;
			OnHistoricalSessionUploadedOnRemoteStorage -= OnZeroOrHistoricalSessionUploaded;
			spoParameters.ContainerCollectManager.CollectFinishedOnItem -= OnCollectFinishedOnItem;
			spoParameters.ContainerCollectManager.CollectAicFinishedOnItem -= OnCollectAicFinishedOnItem;
			spoParameters.StateInTimeUIManagerFacadeProvider.Get().Stop();
			base.StopTaskCore(timeToWaitRunningTasks);
		}

		/// <summary>
		/// Disposes the parameter-held services one after another, ending with the cache nodes.
		/// </summary>
		public override void Dispose()
		{
			spoParameters.BulkManager.Dispose();
			spoParameters.ImpersonationCache.Dispose();
			spoParameters.StateInTimeUIManagerFacadeProvider.Get().Dispose();
			spoParameters.DcReceiverManager.Dispose();
			spoParameters.DisposeCacheNodes();
		}

		/// <summary>
		/// A wanted context that is already in currentlyRunningTasks only has its period refreshed;
		/// a new one is scheduled. Contexts that are no longer wanted are removed separately by
		/// StopUnnecessaryOrdinalCustomTasks.
		/// </summary>
		protected override void StartOrProcessOrdinalCustomTasks(CommonConfiguration commonConfiguration, ContainerConfiguration containerConfiguration)
		{
			foreach (var context in GetCommonContexts(containerConfiguration.IsStateInTimeEnabled(), containerConfiguration.AicEnabled))
			{
				if (currentlyRunningTasks.Contains(context))
				{
					UpdateScheduledTask(context, commonConfiguration, containerConfiguration);
				}
				else
				{
					StartScheduledTask(context, commonConfiguration, containerConfiguration);
				}
			}
		}

		/// <summary>
		/// Each case that breaks out of the switch ends by recording the context as running and
		/// mapping this container to true in the facade. UploadToAicSession, CreateTeamsReport and
		/// unknown contexts return first, so they are never recorded; those two run only from
		/// collect events.
		/// </summary>
		private void StartScheduledTask(Context context, CommonConfiguration commonConfiguration, ContainerConfiguration containerConfiguration)
		{
			switch (context)
			{
			case Context.ClearCaches:
				ScheduleTask(Context.ClearCaches, commonConfiguration.Timeouts.CleanCachesPeriod, tasks.ClearCachesTask, GetClearCachesArguments, null, true, true, false);
				break;
			case Context.ClearSessions:
				ScheduleTask(Context.ClearSessions, commonConfiguration.Timeouts.CleanLocalStoragePeriod, tasks.ClearSessionsTask, GetClearSessionsArguments, null, true, true, false);
				break;
			case Context.RemoveFromZeroSession:
				// Takes its period from the container's timeouts rather than the common ones, and
				// sends results to HandleRemoveFromTeamsZeroSession.
				ScheduleTaskIfNotScheduled(context, containerConfiguration.TimeoutsSettings.RemovingFromZeroSessionPeriod, tasks.ClearZeroSession, GetClearZeroSessionArguments, HandleRemoveFromTeamsZeroSession, true, true);
				break;
			case Context.CollectAic:
				// Aic collection is scheduled separately because its first delay is derived from a
				// start time and not from a fixed period.
				ScheduleStartCollectAic(containerConfiguration);
				break;
			case Context.RemoveFromAicSession:
				ScheduleTask(Context.RemoveFromAicSession, containerConfiguration.AicTimeoutsSettings.RemoveFromAicSessionPeriod, tasks.RemoveFromAicSession, GetRemoveFromAicSessionTaskArguments, null, true, true, true);
				break;
			case Context.ClearAic:
				// Builds the same arguments as GetClearAicTaskArguments, but inline.
				ScheduleTask(Context.ClearAic, containerConfiguration.AicTimeoutsSettings.CleanAicPeriod, tasks.ClearAicTask, () => new global::Ellavan.O365.Spa.Sit.Container.ClearAic.Arguments(container, spoParameters.ConfigurationProvider), null, true, true, true);
				break;
			case Context.UploadToAicDb:
				// On the path from StartOrProcessOrdinalCustomTasks, UploadToAicDb is only wanted
				// when the same AicEnabled value is true, so there this check always holds.
				if (containerConfiguration.AicEnabled)
				{
					ScheduleTask(Context.UploadToAicDb, containerConfiguration.AicTimeoutsSettings.UploadingAicSessionToDbPeriod, tasks.UploadToAicDb, GetUploadToAicDbArguments, null, true, true, true);
				}
				break;
			case Context.UpdateIxdevoDataContinuous:
			{
				// The CollectIxdevoData task repeats at the classification settings update
				// interval.
				TimeSpan period = containerConfiguration.ClassificationSettingsUpdateInterval;
				ScheduleTaskIfNotScheduled(context, period, tasks.CollectIxdevoDataTask, GetIxdevoDataCollectorArguments, null, true, true);
				break;
			}
			case Context.UploadToAicSession:
			case Context.CreateTeamsReport:
			default:
				return;
			}
			currentlyRunningTasks.Add(context);
			spoParameters.StateInTimeUIManagerFacadeProvider.Get().SetContainersToProcess(new Dictionary<Guid, bool> { { container, true } });
		}

		/// <summary>
		/// Mirrors StartScheduledTask but only changes the periods of contexts already scheduled.
		/// CollectAic goes through UpdateScheduledCollectAicTask so that a changed start time is
		/// taken into account, and the event-only contexts are ignored.
		/// </summary>
		private void UpdateScheduledTask(Context context, CommonConfiguration commonConfiguration, ContainerConfiguration containerConfiguration)
		{
			switch (context)
			{
			case Context.ClearCaches:
				SetScheduledTaskPeriod(context, commonConfiguration.Timeouts.CleanCachesPeriod);
				break;
			case Context.ClearSessions:
				SetScheduledTaskPeriod(context, commonConfiguration.Timeouts.CleanLocalStoragePeriod);
				break;
			case Context.RemoveFromZeroSession:
				SetScheduledTaskPeriod(context, containerConfiguration.TimeoutsSettings.RemovingFromZeroSessionPeriod);
				break;
			case Context.CollectAic:
				UpdateScheduledCollectAicTask(containerConfiguration.CollectAicSettings);
				break;
			case Context.RemoveFromAicSession:
				SetScheduledTaskPeriod(context, containerConfiguration.AicTimeoutsSettings.RemoveFromAicSessionPeriod);
				break;
			case Context.ClearAic:
				SetScheduledTaskPeriod(context, containerConfiguration.AicTimeoutsSettings.CleanAicPeriod);
				break;
			case Context.UploadToAicDb:
				if (containerConfiguration.AicEnabled)
				{
					SetScheduledTaskPeriod(context, containerConfiguration.AicTimeoutsSettings.UploadingAicSessionToDbPeriod);
				}
				break;
			case Context.UpdateIxdevoDataContinuous:
				SetScheduledTaskPeriod(context, containerConfiguration.ClassificationSettingsUpdateInterval);
				break;
			case Context.UploadToAicSession:
			case Context.CreateTeamsReport:
				break;
			}
		}

		/// <summary>
		/// Stops normal, Aic and statistics collection on the collect manager. Then each recorded
		/// context is cancelled, dropped from the set and logged at debug level.
		/// </summary>
		protected override void StopAllScheduledOrdinalCustomTasks()
		{
			spoParameters.ContainerCollectManager.StopCollect();
			spoParameters.ContainerCollectManager.StopCollectAic();
			spoParameters.ContainerCollectManager.StopCollectStatistics();
			foreach (Context context in currentlyRunningTasks.Get())
			{
				StopUnnecessaryScheduledTask(context);
				currentlyRunningTasks.Remove(context);
				logger.Debug(string.Format(OptimizedStringRepository.Instance["log_debug_msg_1166"], context));
			}
		}

		/// <summary>
		/// Example: if Aic is switched off while state-in-time stays on and neither isForTeams flag
		/// is set, the wanted set shrinks to ClearCaches, ClearSessions and ClearAic. CollectAic,
		/// RemoveFromAicSession and UploadToAicDb are then cancelled and removed. ToList copies the
		/// selection before the loop removes from the set.
		/// </summary>
		protected override void StopUnnecessaryOrdinalCustomTasks(bool isStateInTimeEnabled, bool aicEnabled)
		{
			var contexts = GetCommonContexts(isStateInTimeEnabled, aicEnabled);
			foreach (var context in currentlyRunningTasks.Get().Where(c => !contexts.Contains(c)).ToList())
			{
				StopUnnecessaryScheduledTask(context);
				currentlyRunningTasks.Remove(context);
				logger.Debug(string.Format(OptimizedStringRepository.Instance["log_debug_msg_1166"], context));
			}
			// Turning state-in-time off also stops normal collection, on top of cancelling the
			// contexts above.
			if (!isStateInTimeEnabled)
			{
				spoParameters.ContainerCollectManager.StopCollect();
			}
		}

		/// <summary>
		/// Cancels the schedule of a context, and for UpdateIxdevoDataContinuous also stops the
		/// receiver. Any other context, including the event-only ones, is only logged as an error.
		/// </summary>
		private void StopUnnecessaryScheduledTask(Context context)
		{
			switch (context)
			{
			case Context.ClearCaches:
			case Context.ClearSessions:
			case Context.RemoveFromZeroSession:
			case Context.RemoveFromAicSession:
			case Context.CollectAic:
			case Context.UploadToAicDb:
			case Context.ClearAic:
				CancelTaskIfScheduled(context);
				break;
			case Context.UpdateIxdevoDataContinuous:
				CancelTaskIfScheduled(context);
				spoParameters.DcReceiverManager.Stop();
				break;
			default:
				logger.Error(string.Format(OptimizedStringRepository.Instance["log_error_msg_1169"], context));
				break;
			}
		}

		/// <summary>
		/// Example: with state-in-time and Aic on and neither Teams flag set, the set is
		/// ClearCaches, ClearSessions, CollectAic, RemoveFromAicSession, UploadToAicDb and
		/// ClearAic. With both Teams flags set, it is ClearCaches, ClearSessions,
		/// RemoveFromZeroSession and UpdateIxdevoDataContinuous. With both inputs off outside
		/// Teams, it is only ClearAic.
		/// </summary>
		private HashSet<Context> GetCommonContexts(bool isStateInTimeEnabled, bool aicEnabled)
		{
			var contexts = new HashSet<Context>();
			if (isStateInTimeEnabled)
			{
				contexts.AddRange(CommonTasks);
				if (ProductInfo.isForTeams)
				{
					contexts.AddRange(TeamsTasks);
				}
			}
			// This check reads the isForTeams member, while the group above reads
			// ProductInfo.isForTeams. When this flag is set, neither the Aic contexts nor ClearAic
			// are added.
			if (isForTeams)
			{
				return contexts;
			}
			if (aicEnabled)
			{
				contexts.AddRange(CommonSpoTasks);
			}
			// ClearAic is added whatever the two input flags are, as long as the early return
			// above was not taken.
			contexts.Add(Context.ClearAic);
			return contexts;
		}

		/// <summary>
		/// Passes the common configuration to the collect manager first. Then it passes the
		/// state-in-time flag, the usage statistics flag, the Aic-only flag and the per-item
		/// configuration map.
		/// </summary>
		protected override void HandleConfigurationCustom(
			bool isStateInTimeEnabled,
			bool isAicOnly,
			CommonConfiguration commonConfiguration,
			ContainerConfiguration containerConfiguration)
		{
			spoParameters.ContainerCollectManager.UpdateCommonConfiguration(commonConfiguration);
			spoParameters.ContainerCollectManager.UpdateConfiguration(isStateInTimeEnabled, commonConfiguration.UsageStatisticsConfiguration.Enabled, isAicOnly, containerConfiguration.ItemConfigurationMap);
		}

		/// <summary>
		/// Result handler that does nothing; Execute is given it, so the report is discarded.
		/// </summary>
		private static void HandleCreateTeamsReportTaskResult(TaskResult taskResult, EmptyReport summary)
		{
		}

		/// <summary>
		/// Uses the inherited lastCollectSettings.
		/// </summary>
		protected override global::Ellavan.Spa.Common.Sit.Task.Container.Collect.Arguments GetStartCollectArguments()
		{
			return new global::Ellavan.O365.Spa.Sit.Container.Collect.Arguments(container, lastCollectSettings, spoParameters.CollectionDataStorage, spoParameters.ContainerCollectManager, spoParameters.LicenseManager);
		}

		/// <summary>
		/// Looks the item up by its exact key first, then falls back to the first item whose
		/// ContainerId and ItemValue match ignoring case. If no folder name results, the failure is
		/// logged and registered for the item. Arguments are still returned with a null folder
		/// name, and CreateTeamsReportOnCollectFinished still executes the task with them.
		/// </summary>
		private global::Ellavan.O365.Spa.Sit.Container.CreateTeamsReport.Arguments GetCreateTeamsReportArguments(HostItemKey instanceConfigKey, IEnumerable<string> liveZeroSnapshotFileNames, IStatusRegistrator statusRegistrator)
		{
			var instance = spoParameters.HostConfigurationManager.TryGetItemByKey(instanceConfigKey);
			if (instance == null)
			{
				instance = spoParameters.HostConfigurationManager.GetItems().FirstOrDefault(x => string.Equals(x.Key.ContainerId, instanceConfigKey.ContainerId, StringComparison.OrdinalIgnoreCase)
					&& string.Equals(x.Key.ItemValue, instanceConfigKey.ItemValue, StringComparison.OrdinalIgnoreCase));
			}
			// An item that is not a HostItemConfiguration<HostItemKey> also gives null here, the
			// same as a missing item.
			var teamsFolderName = (instance as HostItemConfiguration<HostItemKey>)?.FolderName;
			if (teamsFolderName == null)
			{
				logger.Error(OptimizedStringRepository.Instance["log_error_msg_1176"]);
				statusRegistrator.AddItemFailed(Context.CreateTeamsReport.ToString(), instanceConfigKey, new ArgumentException(OptimizedStringRepository.Instance["log_error_teams_folder_not_found_in_configuration_1868"]));
			}
			return new global::Ellavan.O365.Spa.Sit.Container.CreateTeamsReport.Arguments(instanceConfigKey, liveZeroSnapshotFileNames, spoParameters.SitLocalSessionsProvider, teamsFolderName, spoParameters.ZeroSessionSnapshotsSynchronizer, CreateObjectClassifier());
		}

		/// <summary>
		/// Reads lastAicCollectSettings, which ScheduleStartCollectAic and
		/// UpdateScheduledCollectAicTask keep up to date.
		/// </summary>
		private global::Ellavan.O365.Spa.Sit.Container.CollectAic.Arguments GetCollectAicArguments()
		{
			return new global::Ellavan.O365.Spa.Sit.Container.CollectAic.Arguments(container, lastAicCollectSettings, spoParameters.CollectionDataStorage, spoParameters.ContainerCollectManager, GetStatusRegistrator(Context.CollectAic), spoParameters.AicLicenseManager, spoParameters.ContainersRefreshableProvider);
		}

		private global::Ellavan.O365.Spa.Sit.Container.UploadToAic.Arguments GetUploadToAicDbArguments()
		{
			return new global::Ellavan.O365.Spa.Sit.Container.UploadToAic.Arguments(container, spoParameters.DatabaseFacade, spoParameters.AicLicenseManager);
		}

		/// <summary>
		/// The first delay is the time until the next collection start, computed from
		/// StartCollection and Period at the current time. The skip flag is true only when stored
		/// collection data exists, its settings equal the current ones, and WasCollectTaskSkipped
		/// reports a missed start since the recorded start time.
		/// </summary>
		private void ScheduleStartCollectAic(ContainerConfiguration containerConfiguration)
		{
			if (containerConfiguration.AicEnabled)
			{
				var collectionData = spoParameters.CollectionAicDataStorage.GetCollectionData();
				TimeSpan currentTimeNextTimeDelta = GetCurrentTimeNextTimeDelta(containerConfiguration.CollectAicSettings.StartCollection, containerConfiguration.CollectAicSettings.Period, DateTime.Now);
				bool collectTaskSkipped = collectionData != null && !IsSettingsChanged(collectionData.Settings, containerConfiguration.CollectAicSettings)
					&& WasCollectTaskSkipped(collectionData.Started, collectionData.Settings.StartCollection, collectionData.Settings.Period, DateTime.Now);
				ScheduleTask(Context.CollectAic, currentTimeNextTimeDelta, tasks.StartCollectAic, GetCollectAicArguments, HandleCollectAicResult, collectTaskSkipped, true, true);
				// Stored after scheduling, so HandleCollectAicResult and later updates work from
				// these settings.
				lastAicCollectSettings = containerConfiguration.CollectAicSettings;
			}
		}

		/// <summary>
		/// After each run the period switches from the initial delay back to the regular Period, so
		/// later runs follow the fixed interval.
		/// </summary>
		private void HandleCollectAicResult(TaskResult taskResult, global::Ellavan.O365.Spa.Sit.Container.CollectAic.Report report)
		{
			SetScheduledTaskPeriod(Context.CollectAic, lastAicCollectSettings.Period);
		}

		/// <summary>
		/// Only changed settings lead to rescheduling, with the delay set to the time until the
		/// next start; after that run, HandleCollectAicResult restores the regular period. The new
		/// settings are stored in either case.
		/// </summary>
		private void UpdateScheduledCollectAicTask(CollectSettings collectSettings)
		{
			if (IsSettingsChanged(lastAicCollectSettings, collectSettings))
			{
				TimeSpan currentTimeNextTimeDelta = GetCurrentTimeNextTimeDelta(collectSettings.StartCollection, collectSettings.Period, DateTime.Now);
				SetScheduledTaskPeriod(Context.CollectAic, currentTimeNextTimeDelta);
			}
			lastAicCollectSettings = collectSettings;
		}

		protected override global::Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems.Arguments GetStartCollectFailedItemsArguments()
		{
			return new global::Ellavan.O365.Spa.Sit.Container.CollectFailedItems.Arguments(container, spoParameters.ContainerCollectManager);
		}

		protected override global::Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics.Arguments GetCollectUsageStatisticsArguments()
		{
			return new global::Ellavan.O365.Spa.Sit.Container.CollectUsageStatistics.Arguments(container, spoParameters.CommonConfigurationProvider, spoParameters.ContainerConfigurationProvider, spoParameters.ContainerCollectManager);
		}

		protected override global::Ellavan.Spa.Common.Sit.Task.Container.CollectItem.Arguments GetStartCollectItemArguments(string jobId)
		{
			return new global::Ellavan.O365.Spa.Sit.Container.CollectItem.Arguments(container, jobId, spoParameters.ContainerCollectManager, spoParameters.ContainerConfigurationProvider);
		}

		protected override global::Ellavan.Spa.Common.Sit.Task.Container.Synchronize.Arguments GetSynchronizeArguments()
		{
			return new global::Ellavan.O365.Spa.Sit.Container.Synchronize.Arguments(container, HandleConfiguration, spoParameters.SpoCommonStatus, spoParameters.LicenseManager, spoParameters.ConfigurationProvider, spoParameters.ContainerConfigurationProvider, spoParameters.RemoteCollectorSessionsProvider, spoParameters.LocalCollectorSessionsProvider);
		}

		private global::Ellavan.O365.Spa.Sit.Container.RemoveFromAicSession.Arguments GetRemoveFromAicSessionTaskArguments()
		{
			return new global::Ellavan.O365.Spa.Sit.Container.RemoveFromAicSession.Arguments(container, spoParameters.ContainerConfigurationProvider, spoParameters.AicLocalSessionsProvider, spoParameters.AicSessionSnapshotsSynchronizer);
		}

		private global::Ellavan.O365.Spa.Sit.Container.ClearAic.Arguments GetClearAicTaskArguments()
		{
			return new global::Ellavan.O365.Spa.Sit.Container.ClearAic.Arguments(container, spoParameters.ConfigurationProvider);
		}

		private global::Ellavan.O365.Spa.Sit.Container.ClearCaches.Arguments GetClearCachesArguments()
		{
			return new global::Ellavan.O365.Spa.Sit.Container.ClearCaches.Arguments(spoParameters.ClearCachesLockPolicy, spoParameters.ImpersonationCache, spoParameters.CollectionDataPersistentDictionary, spoParameters.ConfigurationProvider);
		}

		private global::Ellavan.O365.Spa.Sit.Container.ClearSessions.Arguments GetClearSessionsArguments()
		{
			return new global::Ellavan.O365.Spa.Sit.Container.ClearSessions.Arguments(spoParameters.StateInTimeUIManagerFacadeProvider.Get(), spoParameters.ClearSessionLockPolicy, spoParameters.LocalCollectorSessionsProvider, spoParameters.ConfigurationProvider);
		}

		/// <summary>
		/// Handles both zero-session and historical-session uploads; either one only refreshes the
		/// facade's display state.
		/// </summary>
		private void OnZeroOrHistoricalSessionUploaded(object sender, EventArgs e)
		{
			spoParameters.StateInTimeUIManagerFacadeProvider.Get().UpdateDisplayState();
		}

		/// <summary>
		/// Hands the task the receiver manager and three callbacks: StartOrUpdateDcReceiver to
		/// configure, StartDataClassificationReceiver to start and the health writer.
		/// </summary>
		private global::Ellavan.O365.Spa.Sit.Container.CollectIxdevoData.Arguments GetIxdevoDataCollectorArguments()
		{
			var receiverManager = spoParameters.DcReceiverManager;
			var containerId = container;
			Action<SitDcReceiverManager> configureAndStartAction = StartOrUpdateDcReceiver;
			Action startAction = StartDataClassificationReceiver;
			Action<bool, SitDcReceiverManager> writeHealthAction = WriteDataClassificationReceiverHealthData;
			return new global::Ellavan.O365.Spa.Sit.Container.CollectIxdevoData.Arguments(receiverManager, containerId, configureAndStartAction, startAction, writeHealthAction);
		}

		/// <summary>
		/// GetOrCreateDcReceiverIfEnabled gets the same configure and start callbacks used by the
		/// CollectIxdevoData task. The enabled check is passed as a delegate, so the classifier
		/// evaluates it when it calls it and not here. The classifier also shares the receiver lock
		/// policy, this container's status and the manager's cancellation token.
		/// </summary>
		private ISitObjectClassifier CreateObjectClassifier()
		{
			ISpDcReceiver receiver;
			Func<bool> isClassifierEnabled;
			IClassifierConfiguration classifierConfiguration;
			var manager = spoParameters.DcReceiverManager;

			receiver = manager.GetOrCreateDcReceiverIfEnabled(StartOrUpdateDcReceiver, StartDataClassificationReceiver);
			isClassifierEnabled = manager.IsClassifierEnabled;
			classifierConfiguration = manager.GetConfiguration().ClassifierConfiguration;
			var lockPolicy = manager.DcReceiverLockPolicy;
			var containerStatus = spoParameters.SpoCommonStatus.GetSpoContainerStatus(container);
			var cancellationToken = base.CancellationToken;

			return new SitObjectClassifier(receiver, isClassifierEnabled, classifierConfiguration, lockPolicy, containerStatus, cancellationToken);
		}

		/// <summary>
		/// With state-in-time on, errors are refreshed and written to the health log; otherwise
		/// WriteErrorsIfRetentionOver decides what is written.
		/// </summary>
		private void WriteDataClassificationReceiverHealthData(bool isStateInTimeEnabled, SitDcReceiverManager receiverManager)
		{
			ISpoContainerStatus spoContainerStatus = spoParameters.SpoCommonStatus.GetSpoContainerStatus(container);
			var healthDataManager = new SitDcReceiverHealthDataManager(receiverManager, spoContainerStatus);

			if (isStateInTimeEnabled)
			{
				healthDataManager.RefreshAndWriteErrorsToHealthLog();
			}
			else
			{
				healthDataManager.WriteErrorsIfRetentionOver();
			}
		}

		/// <summary>
		/// Cache nodes are refreshed before the configuration root node is created, and that node
		/// is disposed in finally even when configuring fails. Only item configurations that appear
		/// both in the managed object parameters and in the container's item map take part. If
		/// there are none, the receiver is stopped instead.
		/// </summary>
		private void StartOrUpdateDcReceiver(SitDcReceiverManager dcReceiverManager)
		{
			spoParameters.UpdateCacheNodes();
			var rootNode = spoParameters.CreateConfigurationRootNode();
			try
			{
				var instanceConfigs = spoParameters.HostConfigurationManager.GetItems().ToList();
				var managedObjectParameters = HostConfigurationHelper.GetManagedObjectParameters(
					rootNode,
					dcReceiverManager.ManagedObjectId);
				var itemConfigurationMap = spoParameters.ContainerConfigurationProvider.Get().ItemConfigurationMap;
				var itemConfigsForContainer = instanceConfigs
					.Where(c => managedObjectParameters.ContainsKey(c.Key) && itemConfigurationMap.ContainsKey(c.Key))
					.ToList();
				if (itemConfigsForContainer.Any())
				{
					// The three nodes are needed only for UpdateConfiguration and are disposed
					// right after it, before the sources are touched.
					using (var adObjectNode = spoParameters.RootNode.GetDdcNode())
					using (var managedObjectNode = spoParameters.CreateManagedObjectNode())
					using (var spaOnlineCollectorNode = managedObjectNode.GetSpaOnlineCollectorNode(isForceUpdate: false))
					{
						dcReceiverManager.UpdateConfiguration(
							adObjectNode,
							spaOnlineCollectorNode);
					}
					// Sources that are no longer in the list are removed first. Each remaining
					// item is then added and has its patterns and omit lists refreshed.
					dcReceiverManager.RemoveObsoleteItems(itemConfigsForContainer.Select(i => i.Key).ToList());
					foreach (InstanceConfiguration itemConfig in itemConfigsForContainer)
					{
						dcReceiverManager.AddSource(itemConfig.TenantName, itemConfig.Key);
						CreateAndUpdateManagedObjectConfiguration(itemConfig.Key, dcReceiverManager, itemConfigurationMap[itemConfig.Key]);
					}
				}
				else
				{
					dcReceiverManager.Stop();
					logger.Info(OptimizedStringRepository.Instance["log_info_MsOfficeAudit_data_collector_stopped_due_to_no_any_configured_sites_and_mailboxes_1867"]);
				}
			}
			finally
			{
				rootNode?.Dispose();
			}
		}

		/// <summary>
		/// The cast to ILockPolicy throws if the created configuration does not implement it. Each
		/// collection is copied into a new HashSet under that lock, so the receiver gets separate
		/// copies in which duplicates collapse.
		/// </summary>
		private void CreateAndUpdateManagedObjectConfiguration(HostItemKey instanceConfigKey, SitDcReceiverManager dcReceiverManager, ItemConfiguration spItemConfig)
		{
			var itemConfig = spoParameters.ManagedObjectConfigurationCreationPolicy.Create(instanceConfigKey);
			var lockPolicy = (ILockPolicy)itemConfig;
			var spDocumentOmitList = new SitSpDocumentOmitList(
				global::Ellavan.Spa.Common.Utils.ExecuteWithLock(lockPolicy, () => new HashSet<string>(itemConfig.ExcludedSitItemLocations)),
				global::Ellavan.Spa.Common.Utils.ExecuteWithLock(lockPolicy, () => new HashSet<string>(itemConfig.ExcludedSitSiteCollections)),
				global::Ellavan.Spa.Common.Utils.ExecuteWithLock(lockPolicy, () => new HashSet<string>(itemConfig.IncludedSitSiteCollections)),
				spItemConfig.AllFarm);
			// The SiteCollectionPatterns copy goes to UpdateSourcePatterns under this item's key.
			var excludedPatterns = global::Ellavan.Spa.Common.Utils.ExecuteWithLock(lockPolicy, () => new HashSet<string>(itemConfig.SiteCollectionPatterns));

			dcReceiverManager.UpdateSourcePatterns(excludedPatterns, instanceConfigKey);
			dcReceiverManager.UpdateOmits(spDocumentOmitList, instanceConfigKey);

			logger.Debug(OptimizedStringRepository.Instance["log_debug_msg_1180"]);
		}

		/// <summary>
		/// Logs and returns when GetDcReceiverIfEnabled gives null. Start runs while holding the
		/// receiver lock. On cancellation the receiver is suspended asynchronously and the cancel
		/// is logged; an Hrx exception is logged as a warning, and any other exception propagates.
		/// </summary>
		private void StartDataClassificationReceiver()
		{
			SitDcReceiverManager dcReceiverManager = spoParameters.DcReceiverManager;

			ISpDcReceiver receiver = dcReceiverManager.GetDcReceiverIfEnabled(null);
			if (receiver == null)
			{
				logger.Info(OptimizedStringRepository.Instance["log_info_MsOfficeAudit_data_collector_is_not_enabled_1866"]);
				return;
			}

			try
			{
				logger.Debug(OptimizedStringRepository.Instance["log_debug_msg_1172"]);
				var autoLock = new AutoLock(dcReceiverManager.DcReceiverLockPolicy);
				using (autoLock)
				{
					receiver.Start();
				}
				logger.Info(OptimizedStringRepository.Instance["log_info_MsOfficeAudit_data_collector_started_2505"]);
			}
			catch (OperationCanceledException)
			{
				receiver.SuspendAsync(() => logger.Debug(OptimizedStringRepository.Instance["log_debug_msg_1181"]));
				global::Ellavan.Spa.Common.Core.Logging.LogUtils.LogOperationCanceled(logger);
			}
			catch (Hrx ex)
			{
				logger.Warn(OptimizedStringRepository.Instance["log_warn_smth_1894"], ex);
			}
		}

		/// <summary>
		/// Each message is placed into a format that also carries the given id; the constructor
		/// passes the container id.
		/// </summary>
		private static ILog CreateLog(Guid sessionId)
		{
			return new LogMessageDecorator(LogManager.GetCurrentClassLogger(), messageToFormat => string.Format(OptimizedStringRepository.Instance["log_common_msg_format_in_container"], sessionId, messageToFormat));
		}

		/// <summary>
		/// With ProductInfo.isForTeams, the item's snapshots are uploaded to the session and then
		/// passed to the report task, one after the other. Otherwise they are uploaded to the zero
		/// session.
		/// </summary>
		private void OnCollectFinishedOnItem(object sender, HostItemSnapshotEventArgs e)
		{
			if (ProductInfo.isForTeams)
			{
				UploadToTeamsSessionOnCollectFinished(e.InstanceKey, e.Snapshots, spoParameters.SitLocalSessionsProvider);
				CreateTeamsReportOnCollectFinished(e.InstanceKey, e.Snapshots);
			}
			else
			{
				ExecuteUploadSnapshotsToZeroSession(e.InstanceKey, e.Snapshots, spoParameters.SitLocalSessionsProvider);
			}
		}

		/// <summary>
		/// Uploads to the Aic session first, then runs the Aic database upload.
		/// </summary>
		private void OnCollectAicFinishedOnItem(object sender, HostItemSnapshotEventArgs e)
		{
			UploadToAicSessionOnCollectFinished(e.InstanceKey, e.Snapshots, spoParameters.AicLocalSessionsProvider);
			UploadToAicDbOnCollectFinished(e.InstanceKey, e.Snapshots);
		}

		private static void HandleUploadToAicDbTaskResult(TaskResult taskResult, global::Ellavan.O365.Spa.Sit.Container.UploadToAic.Report report)
		{
		}

		/// <summary>
		/// The snapshot names are not passed on: the task gets container-wide arguments from
		/// GetUploadToAicDbArguments and a result handler that does nothing.
		/// </summary>
		private void UploadToAicDbOnCollectFinished(HostItemKey instanceKey, IEnumerable<string> snapshotFileNames)
		{
			logger.InfoFormat(OptimizedStringRepository.Instance["log_info_msg_1179"], Context.UploadToAicDb, instanceKey);
			tasks.UploadToAicDb.Execute(GetUploadToAicDbArguments(), GetAicStatusRegistrator(Context.UploadToAicDb), HandleUploadToAicDbTaskResult, CancellationToken);
			logger.InfoFormat(OptimizedStringRepository.Instance["log_info_msg_2504"], Context.UploadToAicDb, instanceKey);
		}

		/// <summary>
		/// Reuses the zero-session upload task, giving it the Aic sessions provider and an Aic
		/// status registrator.
		/// </summary>
		private void UploadToAicSessionOnCollectFinished(HostItemKey instanceKey, IEnumerable<string> snapshotFileNames, IProvider<IContainerSessionsExtended> aicSessionsProvider)
		{
			logger.InfoFormat(OptimizedStringRepository.Instance["log_info_msg_1179"], Context.UploadToAicSession, instanceKey);
			tasks.UploadToZeroSession.Execute(GetUploadToZeroSessionTaskArguments(instanceKey, snapshotFileNames, aicSessionsProvider, ProductInfo.isForTeams), GetAicStatusRegistrator(Context.UploadToAicSession), HandleUploadToAicSessionTaskResult, CancellationToken);
			logger.InfoFormat(OptimizedStringRepository.Instance["log_info_msg_2504"], Context.UploadToAicSession, instanceKey);
		}

		private void UploadToTeamsSessionOnCollectFinished(HostItemKey instanceKey, IEnumerable<string> snapshotFileNames, IProvider<IContainerSessionsExtended> teamsSessionsProvider)
		{
			logger.InfoFormat(OptimizedStringRepository.Instance["log_info_msg_1179"], Context.UploadToTeamsSession, instanceKey);
			tasks.UploadToZeroSession.Execute(GetUploadToZeroSessionTaskArguments(instanceKey, snapshotFileNames, teamsSessionsProvider, ProductInfo.isForTeams), GetStatusRegistrator(Context.UploadToTeamsSession), HandleUploadToTeamsSessionTaskResult, CancellationToken);
			logger.InfoFormat(OptimizedStringRepository.Instance["log_info_msg_2504"], Context.UploadToTeamsSession, instanceKey);
		}

		protected override void ExecuteUploadSnapshotsToZeroSession(HostItemKey instanceKey, IEnumerable<string> snapshotFileNames, IProvider<IContainerSessionsExtended> sitZeroSessionsProvider)
		{
			logger.InfoFormat(OptimizedStringRepository.Instance["log_info_msg_1179"], Context.UploadToSitSession, instanceKey);
			tasks.UploadToZeroSession.Execute(GetUploadToZeroSessionTaskArguments(instanceKey, snapshotFileNames, sitZeroSessionsProvider, ProductInfo.isForTeams), GetStatusRegistrator(Context.UploadToSitSession), HandleUploadToZeroSessionTaskResult, CancellationToken);
			logger.InfoFormat(OptimizedStringRepository.Instance["log_info_msg_2504"], Context.UploadToSitSession, instanceKey);
		}

		/// <summary>
		/// One status registrator serves both argument building and execution, so a missing folder
		/// found while building the arguments is recorded in the same status as the run.
		/// </summary>
		private void CreateTeamsReportOnCollectFinished(HostItemKey instanceKey, IEnumerable<string> liveZeroSnapshotFileNames)
		{
			var statusRegistrator = GetStatusRegistrator(Context.CreateTeamsReport);
			logger.InfoFormat(OptimizedStringRepository.Instance["log_info_msg_1179"], Context.CreateTeamsReport, instanceKey);
			tasks.CreateTeamsReportTask.Execute(GetCreateTeamsReportArguments(instanceKey, liveZeroSnapshotFileNames, statusRegistrator), statusRegistrator, HandleCreateTeamsReportTaskResult, CancellationToken);
			logger.InfoFormat(OptimizedStringRepository.Instance["log_info_msg_2504"], Context.CreateTeamsReport, instanceKey);
		}
	}
}
