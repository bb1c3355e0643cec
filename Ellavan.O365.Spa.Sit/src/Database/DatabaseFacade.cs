/*
 * Builds the importers and database managers this product's uploads use, and uploads AIC snapshot
 * data into the reporting database. Full and incremental importers receive item IDs with a
 * database postfix appended, and a wrapper strips it again from their error events. An AIC upload
 * first resolves the container configuration and local session, then runs under a database context
 * lock. Inside the lock it takes locked snapshots, keeps the newest per item and merges each into
 * the database. It then records which snapshots went up, unlocks every snapshot it took, and
 * throws the per-item failures together at the end.
 */
namespace Ellavan.O365.Spa.Sit.Database
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using global::Common.Logging;
    using Ellavan.Common.SitLib.Upload.Importer;
    using Ellavan.O365.Spa.Sit.AIC;
    using Ellavan.O365.Spa.Sit.Snapshot.AIC;
    using Ellavan.O365.Spa.Sit.Snapshot.AIC.Cache;
    using Ellavan.O365.Spa.Sit.Snapshot.AIC.Model;
    using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks;
    using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.DrillDown;
    using Ellavan.O365.Spa.Sit.Upload.Importer;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.ContextProvider;
    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.Provider;
    using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
    using Ellavan.Spa.Common.Sit.Config;
    using Ellavan.Spa.Common.Sit.Database;
    using Ellavan.Spa.Common.Sit.Database.Bulk;
    using Ellavan.Spa.Common.Sit.Task.Container;

    /// <summary>
    /// Specializes the shared facade by overriding its importer and manager factories and its AIC
    /// operations. The shared base supplies connection strings, impersonation runners, bulk
    /// initiators and validation.
    /// </summary>
    internal class DatabaseFacade : Ellavan.Spa.Common.Sit.Database.DatabaseFacade
    {
        /// <summary>
        /// Refreshed and read only when an incremental import task is built; full import tasks
        /// always turn risk assessment off.
        /// </summary>
        private readonly IRefreshableProvider<bool> isRisksFinderEnabledProvider;

        /// <summary>
        /// Held here as well as being passed to the base; the AIC upload path reads its
        /// synchronizer, storage, lock and providers from this reference.
        /// </summary>
        private readonly Database.IParameters parameters;

        /// <summary>
        /// Upload log named by AicLoggerPath.UploadAicLogPath; the database adapter in InsertAic
        /// logs through base.logger instead.
        /// </summary>
        private readonly ILog logger;

        /// <summary>
        /// Passes Core.ProductInfo.isForTeams to the base. The risks-finder provider goes through
        /// Throw.IfNullElseReturn, while parameters is stored as given.
        /// </summary>
        public DatabaseFacade(Database.IParameters parameters, ITimeouts timeouts, IRefreshableProvider<bool> isRisksFinderEnabledProvider) : base(parameters, Core.ProductInfo.isForTeams, timeouts)
        {
            this.isRisksFinderEnabledProvider = Throw.IfNullElseReturn(isRisksFinderEnabledProvider, "isRisksFinderEnabledProvider");
            this.parameters = parameters;
            logger = LogManager.GetLogger(AicLoggerPath.UploadAicLogPath);
        }

        /// <summary>
        /// Wraps FullImport so that its error events report plain item IDs. The task handed over
        /// has postfixed IDs and risk assessment off, as built by GetImportTask.
        /// </summary>
        protected override IImport GetFullImporter(Ellavan.Common.SitLib.Upload.Importer.ImportSessionConfiguration importSessionConfiguration, DbConnectionConfiguration dbConnectionConfiguration, Ellavan.Common.SitLib.Upload.Importer.ImportTask<ISnapshotHolder> importTask, IBulkInitiator bulkInitiator, System.Threading.CancellationToken cancellationToken)
            => new EventHandleWrapperImporter(
                new FullImport(
                    importSessionConfiguration,
                    dbConnectionConfiguration,
                    GetImportTask(importTask),
                    bulkInitiator,
                    new Ellavan.Spa.Common.Sit.Deprecated.Adapter.TraceLoggerAdapter(LogManager.GetLogger<FullImport>()),
                    cancellationToken));

        /// <summary>
        /// Same wrapping as the full importer, but the task comes from GetIncrementalImportTask, so
        /// risk assessment follows the current risks-finder flag.
        /// </summary>
        protected override IImport GetIncrementalImporter(
            Ellavan.Common.SitLib.Upload.Importer.ImportSessionConfiguration importSessionConfiguration,
            Ellavan.Common.SitLib.Upload.Importer.IncrementalImportConfiguration importConfiguration,
            DbConnectionConfiguration dbConnectionConfiguration,
            Ellavan.Common.SitLib.Upload.Importer.ImportTask<ISnapshotHolder> importTask,
            IBulkInitiator bulkInitiator,
            System.Threading.CancellationToken cancellationToken)
            => new EventHandleWrapperImporter(
                new IncrementalImport(
                    importSessionConfiguration,
                    importConfiguration,
                    dbConnectionConfiguration,
                    GetIncrementalImportTask(importTask),
                    bulkInitiator,
                    new Ellavan.Spa.Common.Sit.Deprecated.Adapter.TraceLoggerAdapter(LogManager.GetLogger<IncrementalImport>()),
                    cancellationToken));

        /// <summary>
        /// Connection string, impersonation runner and bulk initiator all derive from
        /// ReportingSettings. container.Id must be a GUID string, because the Guid constructor
        /// throws a FormatException otherwise. Deadlock retries use the zero-session count and
        /// delay.
        /// </summary>
        protected override Ellavan.Common.SitLib.Upload.DataBase.IConfSessionManager GetSessionManager(
            ContainerConfiguration container,
            System.Threading.CancellationToken cancellationToken,
            ILog logger,
            IParameters parameters)
        {
            var connectionString = GetConnectionString(container.ReportingSettings);
            var impersonationContextRunner = GetImpersonationContextRunner(container.ReportingSettings);
            IBulkInitiator bulkInitiator = GetBulkInitiator(container.ReportingSettings);
            return new ConfSessionManagerAdapter(
                connectionString,
                container.Name,
                new Guid(container.Id),
                impersonationContextRunner,
                container.DatabaseSettings.ConnectionTimeout,
                container.DatabaseSettings.OperationTimeout,
                parameters.ProductInfo.SubProductCode,
                new BulkAdapter(bulkInitiator),
                new Ellavan.Spa.Common.Sit.Deprecated.Adapter.TraceLoggerAdapter(logger),
                new Ellavan.Common.SitLib.Upload.DeadlockRetryConfiguration(
                    container.DatabaseSettings.DeadLockRetrySettings.ZeroSessionConfiguration.Count,
                    container.DatabaseSettings.DeadLockRetrySettings.ZeroSessionConfiguration.Delay),
                cancellationToken);
        }

        /// <summary>
        /// Builds the impersonation runner directly from the Windows-authentication flag, user name
        /// and password in ReportingSettings. The connection string comes from the same settings.
        /// </summary>
        protected override Ellavan.Common.SitLib.Upload.DataBase.IConfDbManager GetDbManager(
            ContainerConfiguration container,
            System.Threading.CancellationToken cancellationToken,
            Ellavan.Common.SitLib.Upload.DataBase.DeadlockPriorityLevel deadlockPriority,
            ILog logger,
            IParameters parameters)
        {
            Action<Action> impersonationContextRunner = parameters.ImpersonationContextRunner.GetImpersonationContextRunner(container.ReportingSettings.WindowsAuthentication, container.ReportingSettings.UserName, container.ReportingSettings.Password);

            return new ConfDbManagerAdapter(
                GetConnectionString(container.ReportingSettings),
                impersonationContextRunner,
                container.DatabaseSettings.ConnectionTimeout,
                container.DatabaseSettings.OperationTimeout,
                new Ellavan.Spa.Common.Sit.Deprecated.Adapter.TraceLoggerAdapter(logger),
                cancellationToken)
            {
                DeadlockPriority = (int)deadlockPriority
            };
        }

        /// <summary>
        /// Runs the snapshot upload through this class's GetAicResourcesAndRunOperation, so it is
        /// guarded by the context lock for DbOperation.UploadAicSession.
        /// </summary>
        public override void UploadAicSession()
            => GetAicResourcesAndRunOperation(UploadSnapshotToDatabaseAction, DbOperation.UploadAicSession, this.parameters.CancellationToken);

        /// <summary>
        /// Goes through the base's overload, which takes a container-only action, rather than the
        /// four-argument one defined here.
        /// </summary>
        public override void DeleteAicHosts(IEnumerable<string> hostNames)
            => base.GetAicResourcesAndRunOperation(container => DeleteAicHostFromDatabaseAction(container, hostNames), DbOperation.DeleteAicAicHost, base.parameters.CancellationToken);

        /// <summary>
        /// Processes every locked snapshot group even when some fail. Failures are collected and
        /// thrown as one AggregateException after the successful ones have been passed to
        /// UploadSnapshots. All snapshots taken by GetLockedSnapshotsForUpload are unlocked in the
        /// finally block, whether or not they were chosen or succeeded.
        /// </summary>
        private void UploadSnapshotToDatabase(ContainerConfiguration container, AicSessionSnapshotsSynchronizer snapshotsSynchronizer, CollectionDataStorage externalSnapshotStorage, Ellavan.Spa.Common.Sit.Catalog.ContainerSessions.IContainerSessionsExtended testLocalSessions, IContextProvider<HostItemKey, Dictionary<Core.Configurations.AicRightsMappingSource, HashSet<string>>> collectedGroupsStorageProvider, Ellavan.Common.Sit.LockPolicy.ILockPolicy cacheLock, System.Threading.CancellationToken cancellationToken)
        {
            // Stays null until locking succeeds, so the finally block unlocks only what was
            // actually locked.
            IDictionary<SnapshotKey, ISnapshotHolder> groupedSnapshots = null;
            var exceptions = new List<AicItemException>();
            try
            {
                groupedSnapshots = GetLockedSnapshotsForUpload(snapshotsSynchronizer, externalSnapshotStorage, testLocalSessions);

                // Returning here still runs the finally block, which has nothing to unlock and no
                // errors to throw.
                if (groupedSnapshots.Count == 0)
                {
                    logger.Debug("No snapshot for upload was found in the database");
                    return;
                }

                var forUpload = new Dictionary<SnapshotKey, ISnapshotHolder>();
                // Several snapshots of one item can be locked at different times; grouping by
                // ItemId and ItemValue yields one upload per item.
                var uploadedGroup = groupedSnapshots.GroupBy(pair => new { pair.Key.ItemId, pair.Key.ItemValue });

                foreach (var g in uploadedGroup)
                {
                    HostItemKey key = new HostItemKey
                    {
                        ContainerId = container.Id,
                        ItemId = g.Key.ItemId,
                        ItemValue = g.Key.ItemValue
                    };

                    try
                    {
                        // An item missing from the configuration map is logged and skipped without
                        // being added to exceptions, so it does not make the call throw.
                        if (!container.ItemConfigurationMap.Any(c => c.Key.ItemId == g.Key.ItemId && c.Key.ItemValue == g.Key.ItemValue))
                        {
                            this.logger.Error($"Unable to find configuration for snapshot with id {g.Key}");
                            continue;
                        }

                        var toUpload = g.Select(pair => pair).ToList();

                        // The OperationCanceledException raised here is caught by the general
                        // catch below and recorded. The loop then continues, so each remaining
                        // group records one as well.
                        cancellationToken.ThrowIfCancellationRequested();

                        // Only the newest snapshot is uploaded: for keys at times 10:00 and 10:05,
                        // ordering by Time and taking Last selects 10:05. The older one is still
                        // unlocked in the finally block.
                        var snapshotHolder = toUpload.Count > 1 ? toUpload.OrderBy(pair => pair.Key.Time).Last() : toUpload.First();

                        InsertAic(key, snapshotHolder.Key, snapshotHolder.Value, container, snapshotsSynchronizer, testLocalSessions, collectedGroupsStorageProvider, cacheLock);

                        // Reached only when InsertAic did not throw, including when it returned
                        // early for a missing configuration or an inactive item.
                        forUpload.Add(snapshotHolder.Key, snapshotHolder.Value);
                    }
                    catch (ItemWithExistingTenantException ex)
                    {
                        // A tenant conflict is already an AicItemException carrying its key, so it
                        // is collected as is instead of being wrapped.
                        this.logger.Error(ex);
                        exceptions.Add(ex);
                    }
                    catch (Exception ex)
                    {
                        this.logger.Error(ex);
                        exceptions.Add(new AicItemException(key, ex));
                    }
                }

                // Receives only the successfully processed snapshots, plus the item IDs of every
                // configured item.
                this.parameters.CollectionAicDataStorage.UploadSnapshots(forUpload, container.ItemConfigurationMap.Keys.Select(k => k.ItemId));
            }
            finally
            {
                if (groupedSnapshots != null)
                {
                    // Unlocks every grouped snapshot, including older duplicates and failed items.
                    UnlockSnapshotsForUploading(groupedSnapshots);
                }

                if (exceptions.AnyItem())
                {
                    // Thrown from finally, so it surfaces after unlocking and after
                    // UploadSnapshots has run.
                    throw new Ellavan.Spa.Common.AggregateException(exceptions);
                }
            }
        }

        /// <summary>
        /// Merges one snapshot into the AIC database. It returns silently when the container lacks
        /// a configuration for the key or the item is not in an active container. It throws
        /// ItemWithExistingTenantException when the host cache gives this item a priority other
        /// than 1.
        /// </summary>
        private void InsertAic(HostItemKey key, SnapshotKey snapshotKey, ISnapshotHolder snapshotHolder, ContainerConfiguration container, AicSessionSnapshotsSynchronizer snapshotsSynchronizer, Ellavan.Spa.Common.Sit.Catalog.ContainerSessions.IContainerSessionsExtended testLocalSessions, IContextProvider<HostItemKey, Dictionary<Core.Configurations.AicRightsMappingSource, HashSet<string>>> collectedGroupsStorageProvider, Ellavan.Common.Sit.LockPolicy.ILockPolicy cacheLock)
        {
            // This lookup uses the full HostItemKey, including ContainerId, whereas the caller's
            // check compared only ItemId and ItemValue.
            if (!container.ItemConfigurationMap.ContainsKey(key))
            {
                logger.Error($"Container doesn't contain config for item with key {snapshotKey.ItemId}");
                return;
            }

            // Refreshes first so the active-container check sees the current container list.
            this.parameters.ContainersRefreshableProvider.Refresh();

            var containers = this.parameters.ContainersRefreshableProvider.Get();

            if (!ItemToAicHostCacheHelper.IsActiveItem(key, containers))
            {
                this.logger.Warn($"Item {key.ItemId} doesn't belong to active container. Skipping snapshot uploading");
                return;
            }

            var groupAttribute = collectedGroupsStorageProvider.Get(key);

            Action<Action> impersonationContextRunner = GetImpersonationContextRunner(container.AicReportingSettings);
            snapshotsSynchronizer.TryLockSnapshotForUploadingToDatabase(snapshotKey);

            using var sessionManager = new ConfAicManagerAdapter(GetConnectionString(container.AicReportingSettings), impersonationContextRunner, container.DatabaseSettings.ConnectionTimeout, container.DatabaseSettings.OperationTimeout, new Ellavan.Spa.Common.Sit.Deprecated.Adapter.TraceLoggerAdapter(base.logger));

            // The upload timestamp is the latest Time across all zero-session items, not the time
            // of the snapshot being uploaded.
            var snapshotTime = testLocalSessions.ZeroSession.Items.Keys.Max(k => k.Time);

            using var reader = snapshotHolder.GetReader<Snapshot.Reader.ISnapshotReader>();

            this.logger.Info("Started uploading data into database");
            // The AIC data provider reads the snapshot with the collected group attributes for
            // this key under the shared cache lock. It yields the host name, scan type and
            // resources.
            var uploadingToDbData = new AicDataProvider(reader, container.Id, groupAttribute, cacheLock).Get(snapshotKey.ItemId);
            this.logger.Info($"Data for item with key {key} was read. Container host name is {uploadingToDbData.HostName}");

            // Records this item's host name in the host cache and recomputes priorities across
            // containers. The cache is disposed before a fresh one is opened for the lookup below.
            using (var aicHostCache = ItemToAicHostCacheHelper.GetAicHostCacheFactory().Create())
            {
                aicHostCache.Save(new CachedAicHost { HostName = uploadingToDbData.HostName }, key);
                ItemToAicHostCacheHelper.UpdateCachePriority(containers, aicHostCache);
            }

            using var priorityCache = ItemToAicHostCacheHelper.GetAicHostCacheFactory().Create();
            var priority = priorityCache.GetItemPriority(key, uploadingToDbData.HostName);

            // Priority 1 means this item owns the host name; any other value aborts the item, and
            // the caller collects the exception.
            if (priority != 1)
            {
                this.logger.Error($"Couldn't upload item with key ItemId = {snapshotKey.ItemId} to localhost because the item belongs to another tenant");
                throw new ItemWithExistingTenantException(key);
            }

            this.logger.Info($"Uploading data into database for host name {uploadingToDbData.HostName}...");

            // Resources are materialized into a list before the merge; the merge uses the
            // session-wide timestamp computed above.
            sessionManager.MergeAccess(uploadingToDbData.ScanType, uploadingToDbData.HostName, snapshotTime, uploadingToDbData.Resources.ToList());

            this.logger.Info($"Data for host name {uploadingToDbData.HostName} uploaded into database");
        }

        /// <summary>
        /// Unlocks through the synchronizer in this.parameters, which is the same one
        /// UploadSnapshotToDatabaseAction passes into the upload.
        /// </summary>
        private void UnlockSnapshotsForUploading(IDictionary<SnapshotKey, ISnapshotHolder> forUpload)
        {
            foreach (var snapshotKeyholderPair in forUpload)
            {
                this.parameters.AicSessionSnapshotsSynchronizer.UnlockSnapshotAfterUploadingToDatabase(snapshotKeyholderPair.Key);
            }
        }

        private void DeleteAicHostFromDatabaseAction(ContainerConfiguration container, IEnumerable<string> hostNames)
        {
            AicDatabaseCleaner.DeleteAicHost(container.AicReportingSettings, container.DatabaseSettings, hostNames);
        }

        /// <summary>
        /// The lock attempt is passed as a callback while the last snapshots are gathered.
        /// Snapshots that external storage does not select are unlocked at once, so only the
        /// returned ones stay locked and the caller must unlock them.
        /// </summary>
        private IDictionary<SnapshotKey, ISnapshotHolder> GetLockedSnapshotsForUpload(Ellavan.Spa.Common.Sit.Task.Container.AicSessionSnapshotsSynchronizer snapshotsSynchronizer, Ellavan.Spa.Common.Sit.Task.Container.CollectionDataStorage externalSnapshotStorage, Ellavan.Spa.Common.Sit.Catalog.ContainerSessions.IContainerSessionsExtended testLocalSessions)
        {
            var lastSnapshots = Ellavan.Spa.Common.Sit.Catalog.Session.SessionHelper.GetLastSnapshotsHolders(testLocalSessions.ZeroSession.Items, snapshotsSynchronizer.TryLockSnapshotForUploadingToDatabase);

            var snapshotForUpload = externalSnapshotStorage.GetSnapshotsToUpload(lastSnapshots);

            foreach (var snapshot in lastSnapshots)
            {
                if (!snapshotForUpload.ContainsKey(snapshot.Key))
                {
                    snapshotsSynchronizer.UnlockSnapshotAfterUploadingToDatabase(snapshot.Key);
                }
            }

            return snapshotForUpload;
        }

        /// <summary>
        /// Converts the shared task into this product's form. Import-list and existing-item IDs get
        /// the database postfix, each snapshot gets its own drill-down provider, and risk
        /// assessment is fixed to false.
        /// </summary>
        private ImportTask GetImportTask(Ellavan.Common.SitLib.Upload.Importer.ImportTask<ISnapshotHolder> importTask)
        {
            var task = new ImportTask(snapshot => GetDrillDownProvider(snapshot));
            task.ImportList.AddRange(GetImportList(importTask.ImportList));

            importTask.ExistingItemList.ForEach(itemId => task.ExistingItemList.Add(GetDatabaseId(itemId)));

            task.IsRiskAssessmentEnabled = false;

            return task;
        }

        /// <summary>
        /// Unlike the full task, this refreshes the risks-finder provider on every call, so a
        /// changed setting applies to the next incremental import.
        /// </summary>
        private ImportTask GetIncrementalImportTask(Ellavan.Common.SitLib.Upload.Importer.ImportTask<ISnapshotHolder> importTask)
        {
            var task = new ImportTask(snapshot => GetDrillDownProvider(snapshot));
            task.ImportList.AddRange(GetImportList(importTask.ImportList));

            importTask.ExistingItemList.ForEach(itemId => task.ExistingItemList.Add(GetDatabaseId(itemId)));

            this.isRisksFinderEnabledProvider.Refresh();
            task.IsRiskAssessmentEnabled = this.isRisksFinderEnabledProvider.Get();

            return task;
        }

        /// <summary>
        /// Readers are not opened here; CreationPolicyFactory receives a delegate that calls
        /// GetReader only when the policy creates one.
        /// </summary>
        private IDictionary<string, ICreationPolicy<Snapshot.Reader.ISnapshotReader>> GetImportList(IDictionary<string, ISnapshotHolder> importList) =>
            importList.ToDictionary(
                pair => GetDatabaseId(pair.Key),
                pair =>
                    CreationPolicyFactory.Create(() =>
                        pair.Value.GetReader<Snapshot.Reader.ISnapshotReader>()));

        /// <summary>
        /// Adapts the four-argument action signature by supplying the synchronizer, collection
        /// storage and trustee cache lock from this.parameters.
        /// </summary>
        private void UploadSnapshotToDatabaseAction(ContainerConfiguration container, IContextProvider<HostItemKey, Dictionary<Core.Configurations.AicRightsMappingSource, HashSet<string>>> collectedGroupProvider, Ellavan.Spa.Common.Sit.Catalog.ContainerSessions.IContainerSessionsExtended localTestSession, System.Threading.CancellationToken cancellationToken)
        {
            UploadSnapshotToDatabase(container, this.parameters.AicSessionSnapshotsSynchronizer, this.parameters.CollectionAicDataStorage, localTestSession, collectedGroupProvider, parameters.AicTrusteeCacheLock, cancellationToken);
        }
        /// <summary>
        /// Order matters: the configuration must be available, the database-disabled check and
        /// validation run next, and the local session must be available. Only then is the context
        /// lock for this operation and reporting database key taken; it is held while the action
        /// runs.
        /// </summary>
        private void GetAicResourcesAndRunOperation(Action<ContainerConfiguration, IContextProvider<HostItemKey, Dictionary<Core.Configurations.AicRightsMappingSource, HashSet<string>>>, Ellavan.Spa.Common.Sit.Catalog.ContainerSessions.IContainerSessionsExtended, System.Threading.CancellationToken> action, DbOperation dbOperation, System.Threading.CancellationToken cancellationToken)
        {
            var container = parameters.ConfigurationProvider.GetOrThrowResourceUnavailableException("Database Facade AIC container configuration resource is unavailable");

            CheckIfDatabaseDisabled(container, true);

            ValidateDatabaseCore(container, cancellationToken);

            var localTestSession = parameters.AicLocalSessionsProvider.GetOrThrowResourceUnavailableException("Database Facade AIC local session resource is unavailable");

            using (var contextLock = new AutoContextLock<DbKey>(parameters.DatabaseContextLockProvider.Create(dbOperation), GetDbKeyCore(container.ReportingSettings)))
            {
                action(container, parameters.AicRightsMapProvider, localTestSession, cancellationToken);
            }
        }

        /// <summary>
        /// Appends the postfix resource, so item "abc" becomes "abc" followed by that postfix;
        /// GetItemId reverses this.
        /// </summary>
        private static string GetDatabaseId(string itemId) =>
            itemId + Ellavan.O365.Spa.Sit.Properties.Resources.ItemValueDatabasePostfix;

        /// <summary>
        /// Null throws ArgumentNullException; empty or postfix-less IDs throw ArgumentException.
        /// Otherwise everything before the first occurrence of the postfix is returned.
        /// </summary>
        private static string GetItemId(string databaseId)
        {
            if (databaseId == null)
            {
                throw new ArgumentNullException("databaseId");
            }

            if (databaseId == string.Empty)
            {
                throw new ArgumentException("Database item ID cannot be empty", "databaseId");
            }

            var postfixIndex = databaseId.IndexOf(Ellavan.O365.Spa.Sit.Properties.Resources.ItemValueDatabasePostfix);
            if (postfixIndex < 0)
            {
                throw new ArgumentException(
                    "Database item ID is invalid. Database item ID should be '{{ItemId}}" +
                    Ellavan.O365.Spa.Sit.Properties.Resources.ItemValueDatabasePostfix +
                    "'. Given ID: " + databaseId + ".", "databaseId");
            }

            return databaseId.Substring(0, postfixIndex);
        }

        #region Snapshot drill-down provider

        /// <summary>
        /// One SnapshotDrillDownProvider is created per snapshot, and the returned delegate looks
        /// up drill-down sets by set hash.
        /// </summary>
        private static Func<int, IEnumerable<DrillDownSet>> GetDrillDownProvider(Snapshot.Reader.ISnapshotReader snapshot)
        {
            var snapshotDrillDownProvider = new SnapshotDrillDownProvider(snapshot);
            return setHash => snapshotDrillDownProvider.Get(setHash);
        }

        #endregion

        #region Nested type: EventHandleWrapperImporter

        /// <summary>
        /// Delegates Import unchanged and republishes the inner importer's error events with
        /// database IDs turned back into item IDs.
        /// </summary>
        private sealed class EventHandleWrapperImporter : IImport
        {
            private readonly IImport importer;

            public EventHandleWrapperImporter(IImport importer)
            {
                this.importer = importer;

                // Subscribes once at construction, so errors raised during Import flow through
                // OnImportError.
                importer.ImportErrorEvent += OnImportError;
            }


            public event ImportErrorEventHandler ImportErrorEvent;

            public void Import() => importer.Import();

            /// <summary>
            /// With no subscribers it returns before GetItemId, so a malformed failed ID throws
            /// only when someone is listening.
            /// </summary>
            private void OnImportError(object sender, string failedItemId, SeverityLevel severity, Exception error)
            {
                if (ImportErrorEvent == null)
                {
                    return;
                }

                ImportErrorEvent(sender, GetItemId(failedItemId), severity, error);
            }
        }

        #endregion
    }
}
