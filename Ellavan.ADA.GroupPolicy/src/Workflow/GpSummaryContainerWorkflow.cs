/*
 * Runs Group Policy summary processing for one container, in three stages that share state through
 * instance fields. OnComponentsCreating runs first: it loads the last collected snapshots and
 * builds an LTA handler, unless the product is freeware. When reporting and state-in-time are both
 * enabled, it also sets isNotFirstSession, fills reuploadList and picks a database handler mode.
 * OnComponentExecuted reads those fields to upload each scope item's snapshot to the database and
 * then to the LTA. OnComponentsExecuted commits, builds the summary email from dump files,
 * synchronizes state-in-time snapshots and removes unused session items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.IO.Serialization;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.GroupPolicy.DBReporting;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Reporting.MailNotification.Common;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.Services.Time;
using Ellavan.ADA.Common.DBReporting;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
	/// <exclude />
	/// <summary>
	///     Describes container single identified workflow.
	/// </summary>
	public class GpSummaryContainerWorkflow : AdContainerSynchronizedWorkflow
	{

		/// <summary>
		///     The unique specific identifier of specific workflow instance.
		/// </summary>
		public const string InstanceId = "GpSummaryContainerWorkflow_1300CD9C-685D-4A6E-93D9-3E886A3C868A";

		/// <summary>
		///     Constructs a new instance of <see cref="GpSummaryContainerWorkflow" /> object according to input parameters.
		/// </summary>
		/// <param name="containerId">Container unique identifier.</param>
		/// <param name="subsystem">Collector type.</param>
		/// <param name="waitTimeout">Workflow wait timeout.</param>
		public GpSummaryContainerWorkflow(Guid containerId, string subsystem, TimeSpan waitTimeout, DataCollectionType dataCollectionType)
			: base(containerId, GroupPolicySettings.GroupPolicyAuditedSystemGuid, subsystem, RepositoryHelper.ConstructStatusDirectoryPath(containerId, GroupPolicySettings.GroupPolicyAuditedSystemGuid), waitTimeout, new SummaryExecutionSyncPolicy(SubsystemNames.GroupPolicy, containerId))
		{
			// Kept so that CreateWorkflowComponent can pass it to every scope component it builds.
			this.waitTimeout = waitTimeout;
			this.dataCollectionType = dataCollectionType;
		}

		/// <summary>
		/// Processes a license summary handler with CollectionState.NoData and null changes, then
		/// logs a warning with the ActiveDirectory provider type as its source text.
		/// </summary>
		protected override void OnLicenseExpired()
		{
			var status = ChangeProviderType.ActiveDirectory;
			string lta = RepositoryHelper.ConstructStaPath(CommonContainerConfiguration.CommonSettings.AuditArchive);
			new GpSummaryHandlerCreator().CreateLicenseSummaryHandler(CommonContainerConfiguration.AuditSystemSettings, CollectionState.NoData, lta).Process(null);
			EventLogger.LogRecord(new ServiceRecord(GetLicenseExpiredMessage(), null, Status.Warning, status.ToString()));
		}

		/// <summary>
		/// Tells if workflow needs to perform initial collecting.
		/// </summary>
		public new bool NeedInitial
		{
			get
			{
				// Computed once and cached in the nullable field, so later reads such as the one
				// in OnComponentsExecuted do not build a new completion manager. The property is
				// declared with new, so only callers typed as this class reach it.
				if (!needInitial.HasValue)
				{
					// create GroupPolicy initial completion manager instance
					GpInitialCompletionManager initialCompletionManager = new GpInitialCompletionManager(CommonContainerConfiguration.CommonSettings);
					needInitial = Ellavan.Auditing.Workflow.InitialCompletionServices.ContainerInitialReportHelper.IsNeedInitial(initialCompletionManager, CommonContainerConfiguration);
					System.Diagnostics.Trace.TraceInformation($"GroupPolicy workflow NeedInitial = {needInitial}");
				}
				return needInitial.GetValueOrDefault();
			}
		}

		/// <summary>
		///     Creates a workflow component for specified corporate container scope.
		/// </summary>
		protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
		{
			// The last argument is true whenever isNotFirstSession is still false. For example, in
			// freeware with reporting enabled the method returns before the flag is set, so
			// components are created with true.
			return GpWorkflowComponentsFactory.GetSummaryWorkflowComponent(scopeItem, CommonContainerConfiguration, waitTimeout, this.dataCollectionType, this.isNotFirstSession == false);
		}

		/// <summary>
		///     Performs operations on container components creation.
		/// </summary>
		protected override void OnComponentsCreating()
		{
			// One timestamp is taken before any handler is built, and it is handed to the LTA
			// handler as its modification time.
			DateTime modificationTime = DateTime.UtcNow;
			Dictionary<string, SnapshotInformation> lastCollectedSnapshotInfos = GetLastCollectedSnapshotInfos();
			// Freeware gets no LTA handler, and OnComponentExecuted skips the LTA upload through
			// its null-conditional call.
			ltaHandler = IsFreeware
				? null
				: new GpContainerLtaHandler(CommonContainerConfiguration, lastCollectedSnapshotInfos, modificationTime);
			// If reporting or state-in-time is off, no database handler is created, so per-item
			// database uploads are skipped. The flag is set to true only so that components get
			// false as their first-session argument.
			if (!CommonContainerConfiguration.ReportingSettings.Enabled || !CommonContainerConfiguration.AuditSystemSettings.StateInTimeSettings.Enabled)
			{
				System.Diagnostics.Trace.TraceInformation("Reporting disabled or state in time disabled");
				isNotFirstSession = true;
				return;
			}
			// Freeware also gets no database handler, and isNotFirstSession keeps its default of
			// false.
			if (IsFreeware)
				return;

			try
			{
				// The rename check runs before the helper call below decides the session mode.
				RenameStateInTimeManager renameSitManager = new RenameStateInTimeManager();
				renameSitManager.CheckAndUpdate(CommonContainerConfiguration.Id.ToString());
				// reuploadList is passed by reference and may be filled here; it is read later in
				// OnComponentExecuted.
				isNotFirstSession = GpSitUploadHelper.ZeroSessionNeedsToBeReuploaded(this.CommonContainerConfiguration, CommonContainerConfiguration.CommonSettings.Meta.ProductId, ref reuploadList);
				System.Diagnostics.Trace.TraceInformation($"GroupPolicy workflow OnComponentsCreating. Is not first session = {isNotFirstSession}");

				// When the flag is true, the handler is created in its non-partial mode and every
				// scope item is uploaded.
				if (isNotFirstSession)
				{
					databaseHandler = new GpContainerDatabaseHandler(CommonContainerConfiguration, lastCollectedSnapshotInfos, false);
				}
				// When the flag is false and reuploadList has entries, the handler is created in
				// its partial mode. When the flag is false and the list is empty, no handler
				// exists and nothing is uploaded to the database.
				if (!isNotFirstSession && reuploadList.Count > 0)
				{
					System.Diagnostics.Trace.TraceInformation("GpSummaryContainerWorkflow - Partial sit session(s) need to be uploaded.");
					// Partial session needs to be reuploaded
					databaseHandler = new GpContainerDatabaseHandler(CommonContainerConfiguration, lastCollectedSnapshotInfos, true);
				}
			}
			catch (Exception ex)
			{
				// The exception is only logged, so the workflow continues with databaseHandler
				// possibly still null and runs without database uploads.
				System.Diagnostics.Trace.TraceError(ex.ToString());
				LogWarning("Failed to create database handler: " + ex.Message + ".", null);
			}
		}

		/// <summary>
		/// Returns an empty dictionary when reading snapshots fails, so both handlers always
		/// receive a non-null map.
		/// </summary>
		private Dictionary<string, SnapshotInformation> GetLastCollectedSnapshotInfos()
		{
			Exception ex;
			var lastCollectedSnapshotInfos = new Dictionary<string, SnapshotInformation>();
			try
			{
				var lastCollectedSnapshots =
					SnapshotRepositoryHelper.GetLastCollectedGpSnapshots(
						CommonContainerConfiguration.ScopeCommonSettings,
						CommonContainerConfiguration.CommonSettings.AuditArchive);
				lastCollectedSnapshotInfos = lastCollectedSnapshots;
			}
			catch (Exception exp)
			{
				ex = exp;
				System.Diagnostics.Trace.TraceError(ex.ToString());
				LogWarning("Collection of classic snapshots failed: " + ex.Message, null);
			}
			return lastCollectedSnapshotInfos;
		}


		/// <summary>
		///     Performs actions after specified corporate container scope component execution.
		/// </summary>
		/// <param name="result">Corporate container scope component execution result. </param>
		protected override void OnComponentExecuted(ScopeItemWorkflowExecutionResult result)
		{
			//------- Uploads GroupPolicy Structure Into SIT DB if SIT is enabled
			try
			{
				// This is null when reporting or state-in-time is off, for freeware, when no
				// session mode applied, or when handler creation failed.
				if (databaseHandler != null)
				{
					// A new sync handle is created for each scope item and disposed after the
					// upload and commit finish.
					using (var handle = CommonSitHelper.CreateSitSyncHandle(CommonContainerConfiguration.ReportingSettings.SqlServerInstance, CommonContainerConfiguration.ReportingSettings.Database, GroupPolicySettings.GroupPolicyAuditedSystemGuid))
					{
						handle.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
						// In full mode every item is uploaded. In partial mode only items whose Id
						// appears in reuploadList are uploaded, and in both modes Commit runs only
						// when the upload returns true.
						if (isNotFirstSession)
						{
							if (databaseHandler.UploadItemSnapshot(result.ScopeItem, false))
							{
								databaseHandler.Commit();
							}
						}
						else if (reuploadList.Any(c => c.Id == result.ScopeItem.Id))
						{
							if (databaseHandler.UploadItemSnapshot(result.ScopeItem, true))
							{
								databaseHandler.Commit();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A database failure is only logged, so the LTA upload below still runs for this
				// item.
				System.Diagnostics.Trace.TraceWarning("Failed to save scan data to DB. Scope item: {0}. Exception message: '{1}'", result.ScopeItem.Name, ex);
				LogWarning("Failed to save scan data to DB. Scope item: " + result.ScopeItem.Name + ". Exception message: " + ex.Message, result.ScopeItem.Name);
			}

			// ---------- Add Snapshots to Lta
			try
			{
				ltaHandler?.UploadItemSnapshotToLta(result.ScopeItem);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceWarning("Failed to save scan data to LTA. Scope item: {0}. Exception message: '{1}'", result.ScopeItem.Name, ex);
				// If the component itself ended Critical, its description becomes the inner
				// exception. The error that propagates then carries both the LTA failure and the
				// component failure.
				Exception inner = (result.ExecutionResult.Status == WorkflowComponentStatus.Critical) ? new Exception(result.ExecutionResult.Description) : null;
				throw new Exception(string.Format("Failed to save scan data to LTA. Scope item: {0}. Exception message: '{1}'", result.ScopeItem.Name, ex.Message), inner);
			}
		}



		/// <summary>
		///     Performs actions after execution of all workflow components.
		/// </summary>
		/// <param name="results">Corporate container components execution results. </param>
		protected override void OnComponentsExecuted(IEnumerable<ScopeItemWorkflowExecutionResult> results)
		{
			// ------ Commit to DB
			databaseHandler?.Commit();
			// The final Commit just above runs outside this try block, so an exception there
			// propagates out of the method before the email, state-in-time sync and cleanup run.
			try
			{
				System.Diagnostics.Trace.TraceInformation("Creating summary email report...");
				// Reading the property here triggers the lazy computation if it has not run yet.
				// While initial collection is still needed, no summary email is sent.
				if (NeedInitial)
				{
					System.Diagnostics.Trace.TraceInformation("Initial data collection is required, summary email report is skipped.");
				}
				else
				{
				// The aggregated status of all components sets the logger status and, through
				// GetCollectionState, the collection state of the report.
				var result = ComponentsExecutionResultHelper.AggregateResults(results.Select(c => c.ExecutionResult).ToList());
				EventLogger.UpdateStatus(SummaryContainerHelper.GetLoggerStatus(result.Status));
				var handlersContextAdd = new List<string>();
				var dumpFilesContextAdd = new List<DumpInfo>();
				System.Diagnostics.Trace.TraceInformation("  Constructing audit data provider...");
				foreach (ScopeItemWorkflowExecutionResult cr in results)
				{
					// Every file in each item's summary dump directory becomes a DumpInfo tagged
					// with that item. Directory.GetFiles throws if a directory is missing, and the
					// catch below then skips the whole email.
					Repository repository = RepositoryFactory.CreateStaRepository(this.CommonContainerConfiguration.CommonSettings.AuditArchive, cr.ScopeItem.Name, cr.ScopeItem.Id);
					handlersContextAdd.Add(repository.GpSummaryDumpsDirectory);
					string[] files = Directory.GetFiles(repository.GpSummaryDumpsDirectory);
					foreach (string file in files)
					{
						System.Diagnostics.Trace.TraceInformation(file);
						dumpFilesContextAdd.Add(new DumpInfo()
						{
							DumpPath = file,
							ItemSettings = cr.ScopeItem
						});
					}
				}
				// Reads the dumps as GPChangeElem records ordered by ModificationTime, using a
				// retrying binary reader, a dump info updater and SafeDelete as the dump removal
				// callback.
				IAuditDataProvider<GPChangeElem> auditDataProvider = new SortedDumpsCompletedAuditDataProvider<GPChangeElem, DateTime>(dumpFilesContextAdd,
					SerializableCollectionStorageReaderFactory<GPChangeElem>.CreateRetryBinaryReader,
					c => c.ModificationTime,
					new DateTimeComparer(),
					new GpAuditDataDumpInfoUpdater(),
					DumpInfoServices.SafeDelete,
					new ADCRDeserializationBinder()
				);
				//------ Add into SummaryHandler
				GpSummaryHandlerCreator summaryHandlerCreator = new GpSummaryHandlerCreator();
				string staPath = RepositoryHelper.ConstructStaPath(this.CommonContainerConfiguration.CommonSettings.AuditArchive);
				Ellavan.ADA.Workflow.IChangeHandler handler = summaryHandlerCreator.CreateSummaryHandler(
					this.CommonContainerConfiguration.AuditSystemSettings,
					SummaryContainerHelper.GetCollectionState(result),
					false, staPath);
				// Collected records are cast to IChange and passed to the handler in a single
				// Process call.
				handler.Process(auditDataProvider.CollectAuditData().Cast<IChange>());
				System.Diagnostics.Trace.TraceInformation("Creating summary email report finished");
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError("Summary email report has been failed {0}: {1}", CommonContainerConfiguration.AuditSystemSettings.ContainerName, ex);
				// Email failures are only logged, so the state-in-time synchronization below still
				// runs.
				LogWarning("Failed to create summary email report: " + ex.Message, null);
			}

			//------- Create Snapshots in SIT Database
			try
			{
				// The factory ignores its argument and checks this workflow's own configuration.
				// It returns null unless reporting and state-in-time are both enabled.
				Func<CommonContainerConfiguration, IAuditDatabaseSnapshotReader> databaseSnapshotReaderFactory = c =>
				{
					if (CommonContainerConfiguration.ReportingSettings.Enabled && CommonContainerConfiguration.AuditSystemSettings.StateInTimeSettings.Enabled)
					{
						return new AuditDatabaseSnapshotService(by => new GroupPolicyBulkCopyManager(by));
					}
					return null;
				};

				SitConfigurationSync.Synchronize(
						CommonContainerConfiguration,
						new GroupPolicyLongTermArchiveSnapshotReader(),
						GroupPolicySettings.GroupPolicyAuditedSystemGuid,
						databaseSnapshotReaderFactory);
			}
			catch (Exception ex)
			{
				// A synchronization failure is only traced; unlike the earlier failures, it does
				// not produce a LogWarning.
				System.Diagnostics.Trace.TraceError($"Failed to upload LTA snapshots to SQL database for container {CommonContainerConfiguration.AuditSystemSettings.ContainerName}: {ex}");
			}

			// Unused session items are removed only under the same two settings that enable the
			// database upload.
			if (CommonContainerConfiguration.ReportingSettings.Enabled && CommonContainerConfiguration.AuditSystemSettings.StateInTimeSettings.Enabled)
			{
				LogOutdatedStateInTimeItemsForDeletion();
			}
		}

		/// <summary>
		/// Calls RemoveUnusedSessionItems for this container; a failure is only traced and never
		/// rethrown.
		/// </summary>
		private void LogOutdatedStateInTimeItemsForDeletion()
		{
			try
			{
				GPSitHelper.RemoveUnusedSessionItems(CommonContainerConfiguration);
			}
			catch (Exception ex)
			{
				string message = $"Deleting unused state in time items for container {CommonContainerConfiguration.AuditSystemSettings.ContainerName} has been failed: {ex}";
				System.Diagnostics.Trace.TraceError(message);
			}
		}

		private readonly TimeSpan waitTimeout;
		/// <summary>
		/// Set only in OnComponentsCreating; the true or false flag it is built with selects
		/// partial reupload or full upload.
		/// </summary>
		private GpContainerDatabaseHandler databaseHandler;
		private GpContainerLtaHandler ltaHandler;
		/// <summary>
		/// False by default; becomes true when reporting or state-in-time is disabled, or from the
		/// upload helper's result.
		/// </summary>
		private bool isNotFirstSession;
		private readonly DataCollectionType dataCollectionType;
		/// <summary>
		/// Null until NeedInitial is first read, then holds the cached answer.
		/// </summary>
		private bool? needInitial;
		/// <summary>
		/// Filled by reference in OnComponentsCreating and matched by scope item Id in
		/// OnComponentExecuted.
		/// </summary>
		private List<ScopeCommonSettings> reuploadList = new List<ScopeCommonSettings>();

	}
}
