/*
 * Builds a two-step workflow that audits Azure AD changes for one scope. The first step makes sure
 * at least one snapshot exists and asks the state-in-time service for one when none is stored. The
 * second step runs diff (delta) queries against the Graph API for each stored delta link. For each
 * link it builds query settings, an authenticated client, a page processor and a collector, and
 * every page is written into one shared real-time storage. A collection settings file records when
 * data was last and first collected; it decides whether a stored delta link may be continued and
 * is saved only when a run changed it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.DiffQuery;
using Ellavan.Common.AzureApi.GraphApi.Models;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Time;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureAd.DiffQuery;
using Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors;
using Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors.ComplexPropertiesHandling;
using Ellavan.O365.AzureAd.DiffQuery.Repository;
using Ellavan.O365.AzureAd.Resources;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAdAuditDataModel;
using Ellavan.O365.AzureAdResources;
using EllavanLogging = Ellavan.Auditing.Services.EllavanLogging;
using MsGraphDataModel = Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using ActionWorkItem = Ellavan.Auditing.Workflow.ActionWorkItem;
using Ellavan.O365.AzureServiceClient.StateInTime;

namespace Ellavan.O365.AzureAd.Workflow
{
    internal class DiffQueryWorkflowManager : IWorkflowFactory
    {
        private readonly AzureAdSettings _settings;
        private readonly AzureAdCollectorSettings _collectorSettings;
        private readonly ILogger _logger;
        private readonly DiffQueryWorkflowVersion _workflowVersion;
        private readonly ISnapshotInformationManagerFactory _managerFactory;
        private readonly DiffQueryRepositoryPathManager _diffQueryPathManager;
        /// <summary>
        /// Root of the short-term archive; every path manager, SKU lookup and storage created here
        /// is built from it together with the scope id.
        /// </summary>
        private readonly string _shortTermArchivePath;

        public DiffQueryWorkflowManager(AzureAdSettings settings, AzureAdCollectorSettings collectorSettings, ILogger logger, DiffQueryWorkflowVersion version = DiffQueryWorkflowVersion.Default)
        {
            _settings = settings;
            _collectorSettings = collectorSettings;
            _logger = logger;
            _workflowVersion = version;
            // The workflow version drives two choices: Meissa gets the older snapshot manager
            // factory and, in GetChangesProcessor, stub processors; any other version gets the
            // newer ones.
            _managerFactory = _workflowVersion == DiffQueryWorkflowVersion.Meissa
                ? (ISnapshotInformationManagerFactory)new SnapshotInformationManagerFactory()
                : new SnapshotInformationManagerFactoryNew();

            _shortTermArchivePath = settings.CommonSettings.AuditArchive.ShortTermArchivePath;
            _diffQueryPathManager = new DiffQueryRepositoryPathManager(settings.ScopeSettings.Id, _shortTermArchivePath);
        }

        /// <summary>
        /// The collector is given this zero interval; this class calls the collector's Collect once
        /// per delta link.
        /// </summary>
        private static readonly TimeSpan NotUsedCollectionPollingInterval = TimeSpan.Zero;
        
        public IWorkflow CreateWorkflow()
        {
            Trace.TraceInformation(TechnicalResources.CreationWorkflowForTenant_MsgTxt, _settings.ScopeSettings.Id);
            var result = new Ellavan.Auditing.Workflow.Workflow(true);
            var snapshotPathManager = new SnapshotRepositoryPathManager(_settings.ScopeSettings.Id, _shortTermArchivePath);
            // The snapshot step is added before the change step, and both share one snapshot path
            // manager; CollectDiffQueryChanges returns without work when no snapshot is stored.
            result.AddWorkItem(new ActionWorkItem(() => PreCollectSnapshotFromSiTMs(snapshotPathManager)));
            result.AddWorkItem(new ActionWorkItem(() => CollectDiffQueryChanges(snapshotPathManager)));
            
            return result;
        }

        private void PreCollectSnapshotFromSiTMs(SnapshotRepositoryPathManager pathManager)
        {
            var manager = _managerFactory.GetManager(pathManager.GetManagedObjectPath());
            if (manager.Snapshots.Any())
            {
                // We already have some snapshots, no need to collect one
                return;
            }

            using (var client = new AzureStateInTimeServiceClient())
            {
                // Asks the state-in-time service to collect a snapshot for this container and
                // scope.
                WorkflowComponentExecutionResult executionResult = client.CollectAzureSnapshot(_settings.ScopeSettings.ContainerId, _settings.ScopeSettings.Id);
                // A failed result throws the message of its first service record. A failed result
                // without records, or any other status, lets the workflow go on, and the next step
                // returns early if still no snapshot is stored.
                if (executionResult.Status == WorkflowComponentStatus.Failed && executionResult.ServiceRecords != null && executionResult.ServiceRecords.Any())
                {
                    throw new Exception(executionResult.ServiceRecords.First().Message);
                }
            }
        }

        /// <summary>
        /// Runs one diff query for a delta link, starting from deltaLinkToContinue, and feeds every
        /// page into realTimeStorage. The caller passes an empty string when the stored link must
        /// not be continued. Returns true when at least one page processor call returned true, and
        /// the caller takes that as a change to the collection settings.
        /// </summary>
        private bool ProcessDeltaLinkStorage(DeltaLinkStorage deltaLink, RealTimeStorage realTimeStorage, DateTime since, DateTime asOf, string deltaLinkToContinue)
        {
            // The resource type stored with the delta link chooses the resource and the Graph API
            // version to query.
            var diffQuery = GetDiffQuerySettings(_collectorSettings, deltaLink.QueryResultType);
            var repositoryPathManager = new RepositoryPathManager(_settings.ScopeSettings.Id, _shortTermArchivePath);
            // The endpoint config and the client's connection cache file both live under this
            // scope's audit system path.
            var config = ApiEndpointConfigFactory.Create(repositoryPathManager.GetAuditSystemPath(), _settings.ScopeSettings.Id);

            IAuthenticatedClient authClient = AuthenticatedClientManager.CreateAuthenticatedClient(
                _settings.ScopeSettings,
                _collectorSettings.GraphApiConnectionSettings,
                config,
                repositoryPathManager.GetConnectionCacheFile());

            // RemoveDeltaLinkOnJsonParseError is handed over as a callback, so parse errors
            // reported by the page processor become failed service records.
            var pageProcessor = new DiffQueryPageProcessor(deltaLink, authClient, RemoveDeltaLinkOnJsonParseError, _settings.ScopeSettings.Id, _shortTermArchivePath, since,
                diffQuery, GetChangesProcessor(diffQuery), config);

            bool result = true;
            DateTime updatedSince = DateTime.MinValue;
            // result starts true and is cleared by any page whose ProcessDiffQueryPage returns
            // true. For example, pages returning false, true, false leave it false, and the method
            // returns true.
            Action<DiffQueryPage> processDiffQueryPage = page => { result &= !pageProcessor.ProcessDiffQueryPage(realTimeStorage, page, updatedSince); };

            var diffQueryCollector = new DiffQueryCollector(authClient, processDiffQueryPage, NotUsedCollectionPollingInterval, diffQuery, config);

            Trace.TraceInformation(TechnicalResources.UpdatedSince_MsgTxt + DateTimeFunctions.DateTimeToIso8601String(updatedSince));
            // A failing collection is only traced, not rethrown. Pages handled before the failure
            // still count toward the return value, and the caller goes on with the remaining delta
            // links.
            try
            {
                diffQueryCollector.Collect(deltaLinkToContinue);
            }
            catch (Exception ex)
            {
                Trace.TraceInformation(String.Format(TechnicalResources.ProblemExtractingChangesOfType_MsgTxt, deltaLink.QueryResultType, ex.Message, ex.StackTrace));
            }

            // Runs after every delta link, whether or not the collection failed.
            CleanUpOutdateDumps();

            return !result;
        }

        /// <summary>
        /// Meissa gets stub processors for group membership, admin roles, password changes and
        /// licenses. Other versions get a processor seeded with the last stored SKU list; it is
        /// picked by whether the Graph API version is the Azure AD API or Microsoft Graph.
        /// </summary>
        private IExtendedDiffPropertyProcessor GetChangesProcessor(DiffQuerySettings st)
        {
            if (_workflowVersion == DiffQueryWorkflowVersion.Meissa)
            {
                return new CustomExtendedDiffPropertyProcessor(
                    new List<IComplexPropertyProcessor>()
                    {
                        new ComplexPropertyProcessorStub(TechnicalResources.GroupMembership_SubsytemTxt),
                        new ComplexPropertyProcessorStub(TechnicalResources.AdminRole_SubsytemTxt),
                        new ComplexPropertyProcessorStub(TechnicalResources.User_PasswordChange_SubsytemTxt),
                        new ComplexPropertyProcessorStub(TechnicalResources.User_License_SubsytemTxt)
                    }
                );
            }

            var skuList = SkuProvider.GetLastOrDefault(_settings.ScopeSettings.Id, _shortTermArchivePath).ToList();

            return GraphApiVersionHelper.IsAzureAdApi(st.GraphApiVersion) ? 
                (IExtendedDiffPropertyProcessor) new ExtendedDiffPropertyProcessor(skuList) : 
                new MsGraphExtendedDiffPropertyProcessor(skuList);
        }

        /// <summary>
        /// Contacts are queried with their own Graph API version, and every other resource uses the
        /// general one; RequestMinimal is copied unchanged.
        /// </summary>
        private static DiffQuerySettings GetDiffQuerySettings(AzureAdCollectorSettings collectorSettings, MsGraphDataModel.Resource resource)
        {
            return new DiffQuerySettings()
            {
                GraphApiVersion = resource == MsGraphDataModel.Resource.Contacts 
                    ? collectorSettings.GraphApiConnectionSettings.ContactsGraphApiVersion 
                    : collectorSettings.GraphApiConnectionSettings.GraphApiVersion,
                Resource = resource,
                RequestMinimal = collectorSettings.DiffQueryCollectorSettings.RequestMinimal,
            };
        }

        /// <summary>
        /// Deletes the dump files the provider reports for the range from DateTime.MinValue up to
        /// 30 days before now. In a run now, a dump 31 days old falls in that range and one 29 days
        /// old does not. Any exception is traced and swallowed, so a cleanup error is not thrown to
        /// the collection.
        /// </summary>
        private void CleanUpOutdateDumps()
        {
            try
            {
                string diffQueryPath = _diffQueryPathManager.GetManagedObjectPath();
                DateTime since = DateTime.MinValue;
                DateTime asOf = DateTime.UtcNow;
                List<DumpFileInfo> outdatedSwamps = DefaultDumpsStorageFactory<AzureAdChange>.GetDumpsFileInfoProvider(diffQueryPath, since, asOf.AddDays(-30)).GetDumps().ToList();

                foreach (var outdatedSwamp in outdatedSwamps)
                {
                    FileHelper.DeleteFileSafe(outdatedSwamp.FilePath);
                }

                if (outdatedSwamps.Count > 0)
                {
                    Trace.TraceInformation("Deleted the outdated swamps: " + string.Join(";", outdatedSwamps.Select(x => x.FilePath)) + ".");
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error happen during an attempt to delete the outdated swamps. Exception: {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Only logs a failed service record with the scope name and the message; nothing here
        /// changes the delta link itself.
        /// </summary>
        private void RemoveDeltaLinkOnJsonParseError(string msg)
        {
            _logger.LogRecord(new ServiceRecord(String.Format(Resources.Resources.AzureAuditDataCollectionError, msg), _settings.ScopeSettings.Name, EllavanLogging.Status.Failed, CollectorResources.EventSource));
        }

        /// <summary>
        /// Runs every configured delta link through ProcessDeltaLinkStorage against one real-time
        /// storage, then updates and saves the collection settings. It does nothing when no
        /// snapshot is stored.
        /// </summary>
        private void CollectDiffQueryChanges(SnapshotRepositoryPathManager pathManager)
        {
            var manager = _managerFactory.GetManager(pathManager.GetManagedObjectPath());
            if (!manager.Snapshots.Any())
            {
                return;
            }

            var collectionSettingsManager = new DiffQueryDataCollectionSettingsManager(new DiffQueryRepositoryPathManager(_settings.ScopeSettings.Id, _shortTermArchivePath).GetManagedObjectPath());
            var collectionSettings = collectionSettingsManager.Load();

            bool collectionSettingsChanged = false;
            // Captured once before any query runs, so the saved collection times mark the start of
            // this run, not its end.
            DateTime asOf = DateTime.UtcNow;
            bool executedFirstTime = false;

            // The Graph API has a special rules: one needs to specify asOf at least 30 days before now.
            var maxNumberOfDaysInPast = new TimeSpan(29, 23, 55, 0);
            // Example: a run at noon gives a cut-off of 12:05 on the day 30 days earlier, because
            // 29 days 23 hours 55 minutes are subtracted.
            var latestDateToUse = asOf - maxNumberOfDaysInPast;

            // The request type in the collector settings decides which delta link storages exist
            // under the diff query folder.
            IEnumerable<DeltaLinkStorage> deltaLinks = DeltaLinkStorageFactory.CreateDeltaLinkStorages(_collectorSettings.DiffQueryCollectorSettings.DiffQueryRequestType, _diffQueryPathManager.GetManagedObjectPath());

            var storageFactory = new StorageFactory(manager, _diffQueryPathManager.GetManagedObjectPath(), _shortTermArchivePath, _settings.ScopeSettings.Id);
            var snapshotStorage = storageFactory.CreateSnapshotStorage();
            using (var realTimeStorage = new RealTimeStorage(_diffQueryPathManager.GetManagedObjectPath(), snapshotStorage))
            {
                // Retention is tied to the snapshot time, and only when a snapshot storage was
                // created.
                if (snapshotStorage != null)
                {
                    realTimeStorage.DoRetention(snapshotStorage.SnapshotDateTime);
                }

                foreach (var deltaLink in deltaLinks)
                {
                    string deltaLinkToPersist = deltaLink.Load();
                    // Both times must be older than the cut-off, so a recent initial collection
                    // keeps the link even when the last one is old. For example, a last collection
                    // 40 days ago with an initial one 60 days ago resets the link, while an
                    // initial one 10 days ago keeps it.
                    if (collectionSettings.LastDataCollectionTime < latestDateToUse && collectionSettings.InitialDataCollectionTime < latestDateToUse)
                    {
                        // It means the last collection is more then 29 days and 55 minutes ago. It should not try to continue this query.
                        executedFirstTime = true;
                        deltaLinkToPersist = String.Empty;
                        Trace.TraceInformation(TechnicalResources.DeltaLinkIsTooOld_SettingsEmpty_MsgTxt);
                    }

                    // The last collection time is passed as since; the flags are OR-ed, so a
                    // single link that reports a change is enough to save.
                    collectionSettingsChanged |= ProcessDeltaLinkStorage(deltaLink, realTimeStorage, collectionSettings.LastDataCollectionTime, asOf, deltaLinkToPersist);
                }
            }

            if (collectionSettingsChanged)
            {
                // Left unchanged when no link reported a change, so the next run passes the same
                // since.
                collectionSettings.LastDataCollectionTime = asOf;
                Trace.TraceInformation(TechnicalResources.UpdatedLastDataCollectionTime_MsgTxt, DateTimeFunctions.DateTimeToIso8601String(collectionSettings.LastDataCollectionTime));
            }

            if (executedFirstTime)
            {
                collectionSettings.InitialDataCollectionTime = asOf;
                Trace.TraceInformation(TechnicalResources.UpdatedInitialDataCollectionTime_MsgTxt, DateTimeFunctions.DateTimeToIso8601String(collectionSettings.InitialDataCollectionTime));
            }


            // The settings are written only when at least one of the two times moved.
            if (collectionSettingsChanged || executedFirstTime)
            {
                collectionSettingsManager.Save(collectionSettings);
            }
            else
            {
                Trace.TraceInformation(TechnicalResources.ProcessingCompletedWithLastUpdateTime_MsgTxt, DateTimeFunctions.DateTimeToIso8601String(collectionSettings.LastDataCollectionTime));
            }
        }
    }
}
