/*
 * Builds the workflow that gathers Teams changes for one scope. If the scope has no Teams snapshot
 * yet, a first work item checks Graph permissions and asks the state-in-time service to collect
 * one. A second work item then reads changes through the Graph delta query, running under a
 * per-scope single-instance lock. That run resumes from a stored delta link and from time markers
 * kept in the scope's real-time storage folder. The markers are written back only when new data
 * arrived or a resync took place.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.AzureApi.DiffQuery;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.DiffQuery;
using Ellavan.O365.AzureAd.DiffQuery.Repository;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureActivityDataProvider;
using Ellavan.O365.AzureActivityDataProvider.Teams;
using Ellavan.O365.AzureAd.Resources;
using Ellavan.O365.AzureServiceClient.StateInTime;
using Ellavan.Common.Services.Time;
using Ellavan.O365.AzureAdResources;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.AzureApiHelper;
using Resource = Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel.Resource;

internal sealed class TeamsDiffWorkflowFactory : IWorkflowFactory
{
	private readonly AzureAdSettings entireSettings;
	private readonly AzureAdCollectorSettings settings;
	private readonly ILogger logger;
	private readonly RepositoryTeamsPathManager repositoryTeamsPathManager;

	private readonly string archivePath;

	public TeamsDiffWorkflowFactory(AzureAdSettings entireSettings, ILogger logger)
	{
		this.entireSettings = entireSettings;
		this.logger = logger;

		this.archivePath = this.entireSettings.CommonSettings.AuditArchive.ShortTermArchivePath;

		// The collector settings are loaded once per factory and shared by
		// InitializeTeamsConnection and CollectRealTimeData.
		settings = AzureAdCollectorSettingsManager.GetSettings(entireSettings.ScopeSettings.Id, this.archivePath);

		this.repositoryTeamsPathManager = new RepositoryTeamsPathManager(archivePath, entireSettings.ScopeSettings.Id);
	}

	#region Work Item

	/// <summary>
	/// A zero interval is handed to every DiffQueryCollector this factory creates.
	/// </summary>
	private static readonly TimeSpan RealTimeTimeInterval = TimeSpan.Zero;

	public IWorkflow CreateWorkflow()
	{
		Trace.TraceInformation($"Create Workflow for Scope {entireSettings.ScopeSettings.Id}");

		var workflow = new Ellavan.Auditing.Workflow.Workflow(true);
		
		string snapshotManagedObjectsPath = new Ellavan.O365.AzureAd.Snapshot.SnapshotRepositoryPathManager(entireSettings.ScopeSettings.Id, archivePath).GetManagedObjectPath();
		var snapshotInformationManager = new TeamsSnapshotInformationManager(
			new SnapshotInformationManager(new Ellavan.O365.AzureAd.SnapshotRepositoryManager(snapshotManagedObjectsPath)));

		// The snapshot item is queued only when no snapshot exists; CollectData is queued after it
		// in every case.
		if (!snapshotInformationManager.Snapshots.Any())
		{
			workflow.AddWorkItem(new ActionWorkItem(CollectSnapshot, "Backup cloud objects"));
		}

		workflow.AddWorkItem(new ActionWorkItem(CollectData));

		return workflow;
	}

	#endregion

	#region Collect Snapshot

	private void CollectSnapshot()
	{
		// Permissions are validated before the service is asked for a snapshot.
		InitializeTeamsConnection();
		using (var client = new AzureStateInTimeServiceClient())
		{
			client.CollectTeamsSnapshot(entireSettings.ScopeSettings.ContainerId, entireSettings.ScopeSettings.Id, new SnapshotCollectorSettings());
		}
	}

	#endregion

	#region Collect Data

	private void CollectData()
	{
		// The snapshot list is read again instead of reusing the check in CreateWorkflow, so a
		// snapshot written after the workflow was built is picked up. When there is none, the run
		// returns without loading or saving any settings.
		string snapshotManagedObjectsPath = new Ellavan.O365.AzureAd.Snapshot.SnapshotRepositoryPathManager(entireSettings.ScopeSettings.Id, archivePath).GetManagedObjectPath();
		var snapshotInformationManager = new TeamsSnapshotInformationManager(
			new SnapshotInformationManager(new Ellavan.O365.AzureAd.SnapshotRepositoryManager(snapshotManagedObjectsPath)));

		var snapshotInformationOrNull = snapshotInformationManager.Snapshots.LastOrDefault();
		if (snapshotInformationOrNull == null)
		{
			return;
		}

		var manager = new DiffQueryDataCollectionSettingsManager(repositoryTeamsPathManager.GetRealTimeStoragePath());
		var collectionSettings = manager.Load();

		bool anyNewActivityDataCollected = false;
		// This timestamp is taken once, before collecting, and becomes the value of whichever
		// markers are updated at the end.
		DateTime collectionTime = DateTime.UtcNow;
		bool isResync = false;

		// The threshold is 29 days, 23 hours and 55 minutes before collectionTime.
		DateTime snapshotCollectionTimeThreshold = collectionTime - new TimeSpan(29, 23, 55, 0);

		var storage = new TeamsSnapshotReadOnlyStorage(entireSettings.ScopeSettings.Id, archivePath, snapshotInformationOrNull);

		// Execute Real-Time Collection only by 1 concurrent instance, because we cannot be sure that there would be no resource locks on a machine for concurrent access
		using (var singleInstance = new SingleInstance(SynchronizedWorkflowExecutor.CreateInstanceId(entireSettings.ScopeSettings.Id, "Application Activity Data Collection")))
		{
			// The method waits up to ten minutes for the lock. If it is not acquired, it throws
			// and no settings are saved.
			if (!singleInstance.TryMakeSingleInstance(TimeSpan.FromMinutes(10)))
			{
				throw new TimeoutException("Default execution time for Collect Data exceeded");
			}


				var realTimeStorage = new RealTimeStorage(repositoryTeamsPathManager.GetRealTimeStoragePath(), storage);
				try
				{
					if (storage != null)
					{
						// Retention in real-time storage is keyed on the time of the latest
						// snapshot.
						realTimeStorage.DoRetention(storage.SnapshotDateTime);
					}

					var deltaLinkStorage = new DeltaLinkStorage(repositoryTeamsPathManager.GetRealTimeStoragePath(), Resource.Teams);
					var deltaLink = deltaLinkStorage.Load();

					// A resync requires both markers to be older than the threshold. For example,
					// a last collection 31 days ago with an initial collection 40 days ago
					// resyncs. If the initial collection was 10 days ago, no resync happens. The
					// stored delta link is then replaced, so the collector does not resume from
					// it.
					if (collectionSettings.LastDataCollectionTime < snapshotCollectionTimeThreshold && collectionSettings.InitialDataCollectionTime < snapshotCollectionTimeThreshold)
					{
						isResync = true;
						deltaLink = string.Empty;
						Trace.TraceInformation(ActivityDataProviderResources.ResyncAuditRecords);
					}
					anyNewActivityDataCollected |= CollectRealTimeData(deltaLinkStorage, realTimeStorage, collectionSettings.LastDataCollectionTime, collectionTime, deltaLink);
				}
				finally
				{

					realTimeStorage.Dispose();
				}
		}

		// The last-collection marker advances only when CollectRealTimeData reported data.
		// Otherwise the next run starts from the same time again.
		if (anyNewActivityDataCollected)
		{
			collectionSettings.LastDataCollectionTime = collectionTime;
			Trace.TraceInformation(ActivityDataProviderResources.UpdateSettingsLastDataCollectionTime, DateTimeFunctions.DateTimeToIso8601String(collectionSettings.LastDataCollectionTime));
		}

		if (isResync)
		{
			// Resetting the initial marker means another resync needs roughly 30 more days of both
			// markers going stale.
			collectionSettings.InitialDataCollectionTime = collectionTime;
			Trace.TraceInformation(ActivityDataProviderResources.UpdateSettingsInitialDataCollectionTime, DateTimeFunctions.DateTimeToIso8601String(collectionSettings.InitialDataCollectionTime));
		}

		if (anyNewActivityDataCollected || isResync)
		{
			manager.Save(collectionSettings);
		}
		else
		{
			Trace.TraceInformation(ActivityDataProviderResources.NoActivityCollected, DateTimeFunctions.DateTimeToIso8601String(collectionSettings.LastDataCollectionTime));
		}
	}
	
	private void InitializeTeamsConnection()
	{
		Trace.TraceInformation(ActivityDataProviderResources.ValidatePermissions);
	
		// This local has the same value as the field it shadows.
		var archivePath = entireSettings.CommonSettings.AuditArchive.ShortTermArchivePath; // Influencing scope not needed, because Audit System always present.

		var repositoryPathManager = new RepositoryPathManager(entireSettings.ScopeSettings.Id, archivePath);

		var apiEndpointConfig = ApiEndpointConfigFactory.Create(repositoryPathManager.GetAuditSystemPath(), entireSettings.ScopeSettings.Id);
		// The connection uses the audit-system authenticated client on Graph v1 and is used only
		// by the permission validator.
		var graphApiConnection = new MsGraphApiConnection(Ellavan.O365.AzureAd.AzureAdHelper.AuthenticatedClientManager.CreateAuditSystemAuthenticatedClient(entireSettings.ScopeSettings, settings.GraphApiConnectionSettings, apiEndpointConfig, repositoryPathManager.GetConnectionCacheFile(), false), apiEndpointConfig, GraphApiVersion.MsGraphV1);
		var teamsApiSettings = AzureAdTeamsSettingsManager.GetSettings(entireSettings.CommonSettings.AuditArchive.ShortTermArchivePath);

		var teamsValidator = new TeamsPermissionsValidator(graphApiConnection, teamsApiSettings);
		teamsValidator.Validate();
	}

	private bool CollectRealTimeData(DeltaLinkStorage deltaLinkStorage, RealTimeStorage realTimeStorage, DateTime startTime, DateTime endTime, string deltaLink)
	{
		bool hasMorePages;
		var diffQueryCollectionSettings = CreateDeltaQuerySettings(settings, deltaLinkStorage.QueryResultType);

		var repositoryPathManager = new RepositoryPathManager(entireSettings.ScopeSettings.Id, archivePath);

		var apiEndpointConfig = ApiEndpointConfigFactory.Create(repositoryPathManager.GetAuditSystemPath(), entireSettings.ScopeSettings.Id);
		// Unlike the validation path, this client is created for the ActiveAuditing application
		// type.
		var authenticatedClient = Ellavan.O365.AzureAd.AzureAdHelper.AuthenticatedClientManager.CreateAuthenticatedClient(entireSettings.ScopeSettings, settings.GraphApiConnectionSettings, apiEndpointConfig, repositoryPathManager.GetConnectionCacheFile(), AzureApplicationType.ActiveAuditing);
		var processor = new AzureAdTeamDeltaProcessor(deltaLinkStorage, authenticatedClient, CollectionMessage, entireSettings.ScopeSettings.Id, archivePath, startTime, diffQueryCollectionSettings, apiEndpointConfig);

		DateTime cutoffTime = DateTime.MinValue;
		hasMorePages = true;
		// Each delivered page is processed immediately. Once any page's ProcessDelta returns true,
		// hasMorePages becomes false and stays false. For example, page results false, true, false
		// leave it false.
		Action<DiffQueryPage> deliverer = new Action<DiffQueryPage>((queryPage) => hasMorePages &= !processor.ProcessDelta(realTimeStorage, queryPage, cutoffTime));

		var diffQueryCollector = new DiffQueryCollector(authenticatedClient, deliverer, RealTimeTimeInterval, diffQueryCollectionSettings, apiEndpointConfig);

		Trace.TraceInformation("Teams diff query cutoff time: " + DateTimeFunctions.DateTimeToIso8601String(cutoffTime));

		try
		{
			// Any exception is only traced, so pages delivered before a failure still count toward
			// the result.
			diffQueryCollector.Collect(deltaLink);
		}
		catch (Exception ex)
		{
			// Do not interrupt other resource collections.
			Trace.TraceInformation($"Failed to collect {deltaLinkStorage.QueryResultType}. {ex.Message}, {ex.StackTrace}");
		}

		// Returns true when at least one page's ProcessDelta returned true. It returns false when
		// no pages arrived or every page returned false.
		return !hasMorePages;
	}
	
	
	private static DiffQuerySettings CreateDeltaQuerySettings(AzureAdCollectorSettings settings, Resource resource)
	{
		// Graph version and RequestMinimal come from the collector settings, and the resource
		// comes from the delta link storage's result type.
		return new DiffQuerySettings() { GraphApiVersion = settings.GraphApiConnectionSettings.GraphApiVersion, Resource = resource, RequestMinimal = settings.DiffQueryCollectorSettings.RequestMinimal};
	}

	private void CollectionMessage(string message)
	{
		// This is passed to the delta processor as its message callback. Each message is logged as
		// a failure record under the scope's name.
		logger.LogRecord(new ServiceRecord(string.Format(Ellavan.O365.AzureAd.Resources.Resources.AzureAuditDataCollectionError, message), entireSettings.ScopeSettings.Name, Status.Failure, CollectorResources.EventSource));
	}

	#endregion
}
