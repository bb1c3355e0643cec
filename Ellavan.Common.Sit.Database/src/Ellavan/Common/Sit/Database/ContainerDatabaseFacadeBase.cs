/*
 * Exposes one container's SQL upload database through a shared base class. Each public operation
 * loads the DatabaseConfiguration, checks the connection's Enabled flag, runs a periodic version
 * check, takes a per-database lock chosen for that operation, and then runs a private worker.
 * Derived classes supply only the importers and the session and database managers that the workers
 * use. Historical uploads take one session from the remote container sessions, delete any stored
 * session with the same time, and run a full import. Zero-session uploads lock the newest snapshot
 * of each item, import incrementally the ones with no recorded status, save the new status map,
 * and raise a state-change event around the run.
 */
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Database.Bulk;
using Ellavan.Common.Sit.Database.Configuration;
using Ellavan.Common.Sit.Database.Exceptions;
using Ellavan.Common.Sit.Database.ImpersonationRunner;
using Ellavan.Common.Sit.Impersonation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using static Ellavan.Common.Sit.Sessions.Extensions;
using Ellavan.Common.Sit.Sessions.Session;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;
using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.SitLib.Upload;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using Ellavan.Common.SitLib.Upload.Importer;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
// Both Bulk and SitLib.Upload name an IBulkInitiator; the bulk manager hands out the Bulk one,
// which is also the SitLib.Upload one that the importers take.
using IBulkInitiator = Ellavan.Common.Sit.Database.Bulk.IBulkInitiator;

namespace Ellavan.Common.Sit.Database
{
    /// <summary>
    /// Workers are private and run only through a DoWithParameters overload. The four abstract
    /// factories at the end are the extension points, and the managers they return are disposed
    /// here in using blocks, so implementations must hand out instances the caller may dispose.
    /// </summary>
    public abstract class ContainerDatabaseFacadeBase : IContainerDatabaseFacade
    {
        protected readonly ContainerKey containerKey;
        protected readonly ITracer tracer;
        protected readonly IProvider<IZeroSession> zeroSessionProvider;
        protected readonly IBulkManager<BulkInitContext> bulkManager;
        protected readonly IProvider<IContainerSessions> remoteSessionsProvider;
        protected readonly IProvider<DatabaseConfiguration> configurationProvider;
        /// <summary>
        /// Decides which zero-session snapshots may be uploaded. Every lock taken through it is
        /// released either in TakeUnlockedSnapshotsFromZeroSession or in the finally block of
        /// UploadZeroSession.
        /// </summary>
        protected readonly ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer;
        /// <summary>
        /// Persisted map from each uploaded zero-session snapshot to the status it was recorded
        /// with. It is loaded twice per zero-session upload and saved only after the import returns
        /// normally.
        /// </summary>
        protected readonly IStorage<IReadOnlyDictionary<ZeroSessionSnapshotKey, StatusLevel>> zeroSessionUploadedSnapshotsWithStatus;
        /// <summary>
        /// Built in the private constructor over an in-memory per-DbKey map of task names to times,
        /// so that map lives only as long as this instance.
        /// </summary>
        private readonly IMaintenanceTaskRunner maintenanceTaskRunner;
        protected readonly IImpersonationContextRunner impersonationContextRunner;
        /// <summary>
        /// Maps a DbOperation to the lock policy applied to a DbKey; built in the private
        /// constructor.
        /// </summary>
        protected readonly ICreationPolicy<DbOperation, ILockPolicy<DbKey>> databaseContextLockProvider;

        /// <summary>
        /// Volatile because GetZeroSessionState may read it on any thread while an upload sets and
        /// clears it. It is true only from just before the zero-session import until the finally
        /// block of UploadZeroSession.
        /// </summary>
        private volatile bool isZeroSessionExecutionRunning;
        /// <summary>
        /// Kept private and exposed through the explicit accessors of
        /// OnZeroSessionUploadStateChanged.
        /// </summary>
        private event EventHandler ZeroSessionUploadStateChanged;

        /// <summary>
        /// Runs first for every instance, ahead of the null checks in the protected constructor. It
        /// builds the collaborators this class owns rather than receives.
        /// </summary>
        private ContainerDatabaseFacadeBase(ITracer tracer, ContainerKey containerKey,
            IProvider<DatabaseConfiguration> configurationProvider, IProvider<ImpersonationParameters, ImpersonationToken> impersonationTokenProvider)
        {
            maintenanceTaskRunner = new IntervalGuard(
                new InMemoryMaintainerStorage(new Dictionary<DbKey, IDictionary<string, DateTime>>(), new MonitorResourceLock()),
                new MonitorResourceLock(), tracer);
            // The policy is chosen from the configured DbLockStatus and the operation map, in
            // which only Optimize has an entry, set to MonitorLock. The status map offers only the
            // NoLock and MonitorLock policies.
            databaseContextLockProvider = new DatabaseContextLockProvider(configurationProvider.Adapt(configuration => configuration.UploadConfiguration.DbLockStatus),
                new Dictionary<DbOperation, LockStatus>
                {
                    {DbOperation.Optimize, LockStatus.MonitorLock}
                },
                new Dictionary<LockStatus, ILockPolicy<DbKey>>
                {
                    { LockStatus.NoLock, new NoLockPolicy<DbKey>() },
                    { LockStatus.MonitorLock, new MonitorResourceLock<DbKey>() },
                });
            // Token requests go through a cancellation decorator before the runner uses them.
            impersonationContextRunner = new ImpersonationContextRunner(new ImpersonationTokenProviderCancellationDecorator(impersonationTokenProvider));
        }

        /// <summary>
        /// Chains to the private constructor, then stores each injected collaborator after passing
        /// it through Throw.IfNullElseReturn.
        /// </summary>
        protected ContainerDatabaseFacadeBase(ITracer tracer, ContainerKey containerKey,
            IProvider<DatabaseConfiguration> configurationProvider, IProvider<ImpersonationParameters, ImpersonationToken> impersonationTokenProvider,
            IProvider<IZeroSession> zeroSessionProvider, IBulkManager<BulkInitContext> bulkManager, IProvider<IContainerSessions> remoteSessionsProvider,
            ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer, IStorage<IReadOnlyDictionary<ZeroSessionSnapshotKey, StatusLevel>> zeroSessionUploadedSnapshotsWithStatus)
            : this(tracer, containerKey, configurationProvider, impersonationTokenProvider)
        {
            this.containerKey = Throw.IfNullElseReturn(containerKey);
            this.tracer = Throw.IfNullElseReturn(tracer);
            this.zeroSessionProvider = Throw.IfNullElseReturn(zeroSessionProvider);
            this.bulkManager = Throw.IfNullElseReturn(bulkManager);
            this.remoteSessionsProvider = Throw.IfNullElseReturn(remoteSessionsProvider);
            this.configurationProvider = Throw.IfNullElseReturn(configurationProvider);
            this.zeroSessionSnapshotsSynchronizer = Throw.IfNullElseReturn(zeroSessionSnapshotsSynchronizer);
            this.zeroSessionUploadedSnapshotsWithStatus = Throw.IfNullElseReturn(zeroSessionUploadedSnapshotsWithStatus);
        }

        /// <summary>
        /// Subscribers are notified twice per zero-session upload that reaches the import: once
        /// when the running flag is set and once when the finally block clears it.
        /// </summary>
        public event EventHandler OnZeroSessionUploadStateChanged
        {
            add { ZeroSessionUploadStateChanged += value; }
            remove { ZeroSessionUploadStateChanged -= value; }
        }

        // Lost from the decompiled tree; written from the private helpers and DbOperation values
        // they leave unused, as the SharePoint facade (143 DatabaseFacade) has them. A disabled
        // upload mechanism gives the default value.
        public DateTime GetZeroSessionDateTime(ICancellationToken cancellationToken)
        {
            // A disabled mechanism yields DateTime.MinValue. GetZeroSessionTime reports the same
            // value when no zero session is stored, so callers cannot tell the two cases apart.
            return DoWithParameters(GetZeroSessionTime, DbOperation.GetZeroSessionDateTime, cancellationToken, false, DateTime.MinValue);
        }

        public SessionState GetZeroSessionState(ICancellationToken cancellationToken)
        {
            // The flag is checked before any database access, so a running upload reports
            // RunInProgress even when the mechanism is disabled or the database cannot be reached.
            if (isZeroSessionExecutionRunning)
                return SessionState.RunInProgress;
            // Completed when the stored zero-session date differs from DateTime.MinValue. A
            // disabled mechanism falls back to false and so reports NotUploaded.
            return DoWithParameters(IsZeroSessionEnabled, DbOperation.GetZeroSessionExists, cancellationToken, false, false)
                ? SessionState.Completed
                : SessionState.NotUploaded;
        }

        public IEnumerable<DateTime> GetUploadedHistoricalSessions(ICancellationToken cancellationToken)
        {
            // The result also includes the zero-session date when one is stored. A disabled
            // mechanism yields an empty sequence.
            return DoWithParameters(GetSessionTimes, DbOperation.GetExistingHistoricalSession, cancellationToken, false, Enumerable.Empty<DateTime>());
        }

        public void ThrowIfDatabaseIsNotAvailable(ICancellationToken cancellationToken)
        {
            // With false, a disabled upload mechanism does not throw here: the probe is skipped.
            DoWithParameters(ThrowIfDatabaseIsNotAvailable, DbOperation.ThrowIfDatabaseIsNotAvailable, cancellationToken, false);
        }

        public void OptimizeDatabase(ICancellationToken cancellationToken)
        {
            // Optimize is the one operation with an explicit MonitorLock entry in the lock map
            // built in the private constructor.
            DoWithParameters(OptimizeDatabase, DbOperation.Optimize, cancellationToken, false);
        }

        public void UploadHistoricalSession(DateTime sessionTime, Action<ItemKey, StatusLevel, Exception> itemImportErrorHandler, ICancellationToken cancellationToken)
        {
            DoWithParameters((dbConfiguration, containerSessions, token) =>
            {
                // Passing true makes a disabled mechanism throw
                // DatabaseFacadeResourceNotAvailableException instead of silently skipping the
                // upload.
                UploadHistoricalSession(dbConfiguration, containerSessions, sessionTime, itemImportErrorHandler, token);
            }, DbOperation.UploadHistoricalSession, cancellationToken, true);
        }

        public void RemoveHistoricalSession(DateTime sessionTime, ICancellationToken cancellationToken)
        {
            // Deletion also passes true, so it throws rather than skips when the mechanism is
            // disabled.
            DoWithParameters((dbConfiguration, token) => RemoveHistoricalSession(dbConfiguration, sessionTime, token),
                DbOperation.DeleteHistoricalSession, cancellationToken, true);
        }

        public void UploadZeroSession(Func<ItemKey, StatusLevel, Exception, bool> itemImportErrorHandler, ICancellationToken cancellationToken)
        {
            // Zero-session upload passes false, so a disabled mechanism skips the upload and is
            // not reported as an exception.
            DoWithParameters((configuration, zeroSession, token) =>
                {
                    // This handler returns a bool, and UploadZeroSession uses that result to
                    // decide which failing items get a recorded status.
                    UploadZeroSession(configuration, zeroSession, itemImportErrorHandler, token);
                }, DbOperation.UploadZeroSession, cancellationToken, false);
        }

        private void ThrowIfDatabaseIsNotAvailable(DatabaseConfiguration databaseConfiguration, ICancellationToken cancellationToken)
        {
            // Runs at low deadlock priority. Any exception from opening the manager or reading the
            // version propagates to the caller.
            using (var manager = GetDbManager(databaseConfiguration, cancellationToken, DeadlockPriorityLevel.Low, tracer))
            {
                manager.GetDbVersion();
            }
        }

        private bool IsZeroSessionEnabled(DatabaseConfiguration configuration, ICancellationToken cancellationToken)
        {
            DateTime dateTime;
            using (var sessionManager = GetSessionManager(configuration, cancellationToken, tracer))
            {
                var zeroSessionDateTime = sessionManager.GetZeroSessionDateTime();
                dateTime = zeroSessionDateTime;
            }
            // A stored zero-session date of DateTime.MinValue means no zero session has been
            // uploaded.
            return !dateTime.Equals(DateTime.MinValue);
        }

        private DateTime GetZeroSessionTime(DatabaseConfiguration configuration, ICancellationToken cancellationToken)
        {
            DateTime dateTime;
            using (var sessionManager = GetSessionManager(configuration, cancellationToken, tracer))
            {
                var zeroSessionDateTime = sessionManager.GetZeroSessionDateTime();
                dateTime = zeroSessionDateTime;
            }
            return dateTime;
        }

        private IEnumerable<DateTime> GetSessionTimes(DatabaseConfiguration configuration, ICancellationToken cancellationToken)
        {
            IEnumerable<DateTime> result;
            using (var sessionManager = GetSessionManager(configuration, cancellationToken, tracer))
            {
                // Historical session dates come from the session manager. The zero-session date is
                // appended only when one is stored, so callers see both kinds of date.
                var sessionTimes = sessionManager.GetAvailableSessionCollection().Select(static s =>
                {
                    var confRepSession = s;
                    return confRepSession.SessionDate;
                });
                result = sessionTimes;
                var zeroSessionTime = sessionManager.GetZeroSessionDateTime();
                if (zeroSessionTime.CompareTo(DateTime.MinValue) != 0)
                {
                    result= result.Concat(zeroSessionTime.ToEnumerable());
                }
            }
            return result;
        }

        private void UploadHistoricalSession(DatabaseConfiguration configuration, IContainerSessions sessions, DateTime sessionTime,
            Action<ItemKey, StatusLevel, Exception> itemImportErrorHandler, ICancellationToken cancellationToken)
        {
            // Re-uploading a historical session replaces it. An existing session with the same
            // time is deleted first, so the import never merges into old rows.
            // The session must exist in the remote container sessions. Otherwise this throws
            // before anything is deleted.
            if (!TryGetHistoricalSession(sessionTime, sessions, out var session))
            {
                throw new ArgumentException(string.Format(Strings.SessionNotFoundExceptionFmt, sessionTime));
            }
            // Runs even when the session has no items, so an empty remote session still removes
            // the stored one and imports nothing.
            CheckSessionExistence(configuration, sessionTime, cancellationToken);

            if (session.Items.Count > 0)
            {
                // Every item of the session goes into the import list, and the same item names
                // form the existing-item list. Duplicate item names make ToDictionary in Create
                // throw.
                var importFileHolderCollection = Create(session.Items
                    .ToDictionary(pair => (SnapshotKey)pair.Key, pair => pair.Value),
                    session.Items.Keys.Select(_ => _.ItemKey.Name));
                var sessionConfiguration = CreateHistoricalImportSessionConfiguration(configuration, sessionTime);
                var dbConfiguration = CreateHistoricalDbConnectionConfiguration(configuration);
                var bulker = GetBulkInitiator(configuration.ConnectionConfiguration);
                var importer = GetFullImporter(sessionConfiguration, dbConfiguration, importFileHolderCollection, bulker, cancellationToken);
                // The key array lets ExecuteImport turn item names in import errors back into
                // ItemKeys.
                ExecuteImport(importer, session.Items.Keys.Select(_ => _.ItemKey).ToArray(), itemImportErrorHandler);
            }
        }

        private void CheckSessionExistence(DatabaseConfiguration configuration, DateTime sessionTime, ICancellationToken cancellationToken)
        {
            // Exact DateTime equality against the stored dates decides whether the old session is
            // deleted.
            if (GetSessionTimes(configuration, cancellationToken).Contains(sessionTime))
            {
                RemoveHistoricalSession(configuration, sessionTime, cancellationToken);
            }
        }

        private void UploadZeroSession(DatabaseConfiguration configuration, IZeroSession zeroSession, Func<ItemKey, StatusLevel, Exception, bool> itemImportErrorHandler, ICancellationToken cancellationToken)
        {
            IReadOnlyDictionary<ZeroSessionSnapshotKey, StatusLevel> previouslyUploaded = null;
            IDictionary<ZeroSessionSnapshotKey, ISnapshotHolder> previouslyAddedSnapshots = null;
            try
            {
                // Returns the newest snapshot per item that the synchronizer locked and that has
                // no recorded status yet. These snapshots stay locked until the finally block.
                previouslyAddedSnapshots = TakeUnlockedSnapshotsFromZeroSession(zeroSession);
                previouslyUploaded = zeroSessionUploadedSnapshotsWithStatus.Load();

                // The upload runs when there are new snapshots, or when any recorded item has left
                // ActualItems. A shrinking item list therefore still rewrites the stored status
                // map even with nothing new to import.
                if (previouslyAddedSnapshots.Count > 0 ||
                        previouslyUploaded.Keys.Select(static _ => _.ItemKey).Any(k => !configuration.ActualItems.Contains(k)))
                {
                    // The import list holds only the new snapshots, while the existing-item list
                    // holds every actual item name.
                    var filteredZeroSession = Create(
                        previouslyAddedSnapshots.ToDictionary(pair => (SnapshotKey)pair.Key, pair => pair.Value),
                        configuration.ActualItems.Select(static k => k.Name));
                    tracer.Info(filteredZeroSession.ToString());

                    // The session time is the newest CollectTime across all zero-session items,
                    // not only the filtered ones. With no items it is SqlDateTime.MinValue, the
                    // SQL Server datetime minimum, rather than DateTime.MinValue.
                    var lastZeroSessionUploadedItemsNames = zeroSession.Items.Count > 0 ? zeroSession.Items.Keys.Select(_ => _.CollectTime).Max() : (DateTime)SqlDateTime.MinValue;
                    var sessionConfiguration = CreateZeroSessionImportSessionConfiguration(configuration, lastZeroSessionUploadedItemsNames);
                    var incrementalImportConfiguration = CreateIncrementalImportConfiguration(configuration.UploadConfiguration);
                    var dbConfiguration = CreateZeroSessionDbConnectionConfiguration(configuration);
                    var bulker = GetBulkInitiator(configuration.ConnectionConfiguration);
                    // Set only here, after the configurations are built, so a failure before this
                    // point raises no state-change event.
                    isZeroSessionExecutionRunning = true;
                    SafeInvokeZeroSessionUploadStateChanged();
                    var uploadedSnapshots = new Dictionary<ItemKey, StatusLevel>();
                    // Records a status only when the caller's handler returns true. Items whose
                    // errors the handler declines, and items with no error, are later stored as
                    // Success.
                    void onItemImportError(ItemKey key, StatusLevel status, Exception ex)
                    {
                        if (itemImportErrorHandler(key, status, ex))
                            uploadedSnapshots[key] = status;
                    }
                    var importer = GetIncrementalImporter(sessionConfiguration, incrementalImportConfiguration, dbConfiguration, filteredZeroSession, bulker, cancellationToken);
                    // Error mapping uses every zero-session item key of this container, not just
                    // the keys in the import list.
                    ExecuteImport(importer,
                        zeroSession.Items.Keys.Select(static _ => _.ItemKey).Where(_ => _.Container.Equals(containerKey)).ToArray(),
                        onItemImportError);

                    // The new map holds each new snapshot with its recorded error status or
                    // Success, plus earlier entries whose item is still actual and has no new
                    // snapshot. Example: earlier {A@t1: Success, B@t1: Warning}, new {A@t2} and
                    // ActualItems {A} give {A@t2: Success}. B is dropped and A@t1 is replaced.
                    var newValues = previouslyAddedSnapshots.Keys
                        .Select(k => new KeyValuePair<ZeroSessionSnapshotKey, StatusLevel>(k, uploadedSnapshots.GetValueOrDefault(k.ItemKey, StatusLevel.Success)))
                        .Concat(previouslyUploaded
                            .Where(p => configuration.ActualItems.Contains(p.Key.ItemKey))
                            .Where(p => !previouslyAddedSnapshots.Any(a => a.Key.ItemKey.Equals(p.Key.ItemKey))))
                        .ToDictionary(k => k.Key, k => k.Value);
                    // Reached only when ExecuteImport returns normally. If it throws, the stored
                    // map is left as it was and those snapshots stay unrecorded.
                    zeroSessionUploadedSnapshotsWithStatus.Save(newValues);
                }
            }
            finally
            {
                if (previouslyAddedSnapshots != null)
                {
                    // Releases the locks kept by TakeUnlockedSnapshotsFromZeroSession whether or
                    // not the import succeeded.
                    UnlockSnapshots(previouslyAddedSnapshots);
                }
                // Clears the flag and raises the second event only when the first event was
                // raised.
                if (isZeroSessionExecutionRunning)
                {
                    isZeroSessionExecutionRunning = false;
                    SafeInvokeZeroSessionUploadStateChanged();
                }
            }
        }

        private void ValidateDatabase(DatabaseConfiguration configuration, ICancellationToken cancellationToken)
        {
            var dbKey = CreateDbKey(configuration.ConnectionConfiguration);
            // Validation takes its own lock for DbOperation.Validate and releases it in the
            // finally block before DoWithParameters takes the operation lock, so the two locks are
            // never held together.
            var dbLock = new AutoLock<DbKey>(databaseContextLockProvider.Create(DbOperation.Validate), dbKey);
            try
            {
                // The version check is handed to the maintenance runner, keyed by operation name
                // and DbKey, with ValidateDatabasePeriod as its period. The runner decides from
                // that period whether to run the check on this call.
                maintenanceTaskRunner.TryRunMaintenanceTask(DbOperation.Validate.ToString(), dbKey,
                    configuration.UploadConfiguration.ValidateDatabasePeriod,
                    () => CheckDatabaseVersion(configuration, cancellationToken));
            }
            finally
            {
                dbLock.Dispose();
            }
        }

        private void CheckDatabaseVersion(DatabaseConfiguration configuration, ICancellationToken cancellationToken)
        {
            using (var manager = GetDbManager(configuration, cancellationToken, DeadlockPriorityLevel.Low, tracer))
            {
                var version = manager.GetDbVersion();
                // A version that differs from the configured DatabaseVersion makes the database
                // count as unavailable. This fails the calling operation before its own lock is
                // taken.
                if (configuration.ConnectionConfiguration.DatabaseVersion != version)
                {
                    throw new DatabaseFacadeResourceNotAvailableException(StringResolver.ResolveString(159640994));
                }
                tracer.Info(string.Format(StringResolver.ResolveString(159640987), StringResolver.ResolveString(159640942), version));
            }
        }

        private void OptimizeDatabase(DatabaseConfiguration databaseConfiguration, ICancellationToken cancellationToken)
        {
            using (var manager = GetDbManager(databaseConfiguration, cancellationToken, DeadlockPriorityLevel.Low, tracer))
            {
                manager.OptimizeDatabase();
            }
        }

        private ImportSessionConfiguration CreateZeroSessionImportSessionConfiguration(DatabaseConfiguration configuration, DateTime dateTime)
        {
            return CreateImportSessionConfiguration(configuration, dateTime, true);
        }

        private IDictionary<ZeroSessionSnapshotKey, ISnapshotHolder> TakeUnlockedSnapshotsFromZeroSession(IZeroSession zeroSession)
        {
            // Asks the synchronizer to lock the newest snapshot of each item; any snapshot it
            // refuses is left out.
            var lockedSnapshots = TryLockSnapshots(zeroSession.Items,
                zeroSessionSnapshotsSynchronizer.TryLockSnapshotForUploadingToDatabase);

            var prevUploadedSnapshotName = zeroSessionUploadedSnapshotsWithStatus.Load().Keys;

            // Snapshots whose exact key already has a recorded status are dropped.
            var unlockedFromLastUploadSnapshots = lockedSnapshots.Where(l => !prevUploadedSnapshotName.Contains(l.Key));
            var unlockNotConcernedSnapshots = unlockedFromLastUploadSnapshots
                .ToDictionary(l => l.Key, l => l.Value);

            // The dropped snapshots are unlocked again at once, so only the returned ones stay
            // locked for the caller to release.
            foreach (var snapshot in lockedSnapshots)
            {
                if (!unlockNotConcernedSnapshots.ContainsKey(snapshot.Key))
                {
                    zeroSessionSnapshotsSynchronizer.UnlockSnapshotAfterUploadingToDatabase(snapshot.Key);
                }
            }

            return unlockNotConcernedSnapshots;
        }

        private IncrementalImportConfiguration CreateIncrementalImportConfiguration(UploadConfiguration uploadConfiguration)
        {
            // Copies three limits from the upload configuration. The divisor is stored under a
            // different name on the import side.
            return new IncrementalImportConfiguration
            {
                MaxDatabaseIdValue = uploadConfiguration.MaxDatabaseIdValue,
                HiddenSiteCollectionsCountDivisor = uploadConfiguration.HiddenSegmentsCountDivisor,
                HiddenObjectsMaxCount = uploadConfiguration.HiddenObjectsMaxCount,
            };
        }

        /// <summary>
        /// Releases each key through the synchronizer; callers pass only keys they hold locked.
        /// </summary>
        private void UnlockSnapshots(IDictionary<ZeroSessionSnapshotKey, ISnapshotHolder> snapshots)
        {
            foreach (var snapshot in snapshots)
            {
                zeroSessionSnapshotsSynchronizer.UnlockSnapshotAfterUploadingToDatabase(snapshot.Key);
            }
        }

        private DbConnectionConfiguration CreateZeroSessionDbConnectionConfiguration(DatabaseConfiguration configuration)
        {
            return CreateDbConnectionConfiguration(configuration, true);
        }

        private DbConnectionConfiguration CreateHistoricalDbConnectionConfiguration(DatabaseConfiguration configuration)
        {
            return CreateDbConnectionConfiguration(configuration, false);
        }

        private ImportSessionConfiguration CreateHistoricalImportSessionConfiguration(DatabaseConfiguration configuration, DateTime sessionTime)
        {
            return CreateImportSessionConfiguration(configuration, sessionTime, false);
        }

        private bool TryGetHistoricalSession(DateTime sessionDateTime, IContainerSessions contSessions, out IHistoricalSession session)
        {
            // The lookup is by exact date through SessionKey, so the time must match a remote
            // session.
            var key = new SessionKey(sessionDateTime);
            return contSessions.Items.TryGetValue(key, out session);
        }

        /// <summary>
        /// create the GetBulkInitiator
        /// </summary>
        /// <param name="connectionConfiguration">contain the specific target DSN where the bulkinitiator needs to be created to</param>
        /// <returns></returns>
        protected IBulkInitiator GetBulkInitiator(ConnectionConfiguration connectionConfiguration)
        {
            var database = connectionConfiguration.Database;
            var server = connectionConfiguration.SqlServerInstance;
            // The bulk manager is asked for an initiator by server instance and database only.
            return bulkManager.GetBulkInitiator(new BulkInitContext(server, database));
        }

        /// <summary>
        /// Derived classes supply the importers and managers. Managers are created per call and
        /// disposed here, and each importer is used once by ExecuteImport.
        /// </summary>
        protected abstract IImport GetFullImporter(ImportSessionConfiguration isc, DbConnectionConfiguration dbc, ImportTask<ISnapshotHolder> it, IBulkInitiator bulker, ICancellationToken cancellationToken);
        protected abstract IImport GetIncrementalImporter(ImportSessionConfiguration isc, IncrementalImportConfiguration iic, DbConnectionConfiguration dbc, ImportTask<ISnapshotHolder> it, IBulkInitiator bulker, ICancellationToken cancellationToken);
        protected abstract IConfSessionManager GetSessionManager(DatabaseConfiguration databaseConfiguration, ICancellationToken cancellationToken, ITracer tracer);
        protected abstract IConfDbManager GetDbManager(DatabaseConfiguration databaseConfiguration, ICancellationToken cancellationToken, DeadlockPriorityLevel deadlockPriority, ITracer tracer);

        private void ExecuteImport(IImport importer, ItemKey[] snapshotKeys, Action<ItemKey, StatusLevel, Exception> errorHandler)
        {
            // The handler is attached to a fresh importer each time, before Import runs, so errors
            // raised during the import reach it.
            importer.ImportErrorEvent +=
                delegate (object _, string itemName, SeverityLevel severityLevel, Exception ex)
                {
                    // Item names from the importer are matched to the first key with that name. An
                    // unknown name gets a new ItemKey built from the name and this container, so
                    // the handler still receives a key.
                    var itemKey = snapshotKeys.FirstOrDefault(k => k.Name.Equals(itemName)) ?? new ItemKey(Guid.Empty, itemName, containerKey);
                    // Importer severity is converted to the StatusLevel that callers receive.
                    var status = SeverityMapper.ToStatusLevel(severityLevel);
                    errorHandler(itemKey, status, ex);
                };
            importer.Import();
        }

        private ImportTask<ISnapshotHolder> Create(IDictionary<SnapshotKey, ISnapshotHolder> items, IEnumerable<string> actualItemNames)
        {
            var importTask = new ImportTask<ISnapshotHolder>();
            var importList = importTask.ImportList;
            // Keyed by item name, so two snapshots with the same name make ToDictionary throw
            // ArgumentException.
            importList.AddRange(items.ToDictionary(pair => pair.Key.ItemKey.Name, pair => pair.Value));
            foreach (var itemName in actualItemNames)
            {
                importTask.ExistingItemList.Add(itemName);
            }
            return importTask;
        }

        private void RemoveHistoricalSession(DatabaseConfiguration configuration, DateTime sessionTime, ICancellationToken cancellationToken)
        {
            using (var manager = GetSessionManager(configuration, cancellationToken, tracer))
            {
                // Deletion is by date only, through a ConfRepSession that carries just
                // SessionDate.
                manager.DeleteSession(new ConfRepSession { SessionDate = sessionTime });
            }
        }

        private DbConnectionConfiguration CreateDbConnectionConfiguration(DatabaseConfiguration configuration, bool isZeroSession)
        {
            Configuration.DeadlockRetryConfiguration deadlockRetryConfiguration;
            var dbConfiguration = CreateDbConnectionConfiguration(configuration.ConnectionConfiguration,
                configuration.UploadConfiguration.ConnectionTimeout, configuration.UploadConfiguration.OperationTimeout,
                configuration.UploadConfiguration.BulkInsertConstraintCheckMode);

            // Zero-session and historical uploads use separate deadlock retry settings; only the
            // count and delay are copied.
            var isZeroSessionConfiguration = isZeroSession ? configuration.ZeroSessionDeadlockRetryConfiguration : configuration.HistoricalSessionDeadlockRetryConfiguration;

            deadlockRetryConfiguration = isZeroSessionConfiguration;
            dbConfiguration.DeadlockRetryConfiguration = new SitLib.Upload.DeadlockRetryConfiguration(deadlockRetryConfiguration.Count, deadlockRetryConfiguration.Delay);

            return dbConfiguration;
        }

        private DbConnectionConfiguration CreateDbConnectionConfiguration(ConnectionConfiguration configuration, int connectionTimeout, int operationTimeout, int bulkInsertConstraintCheckMode)
        {
            // With Windows authentication the connection string has no user or password, yet the
            // impersonation runner still receives the configured credentials along with the flag.
            // The bulk insert mode integer is cast directly to ConstraintCheck.
            return new DbConnectionConfiguration
            {
                ConnectionString = GetConnectionString(configuration),
                ConnectionTimeout = connectionTimeout,
                ImpersonationContextRunner = GetImpersonationContextRunner(configuration),
                OperationTimeout = operationTimeout,
                BulkInsertConstraintCheckMode = (ConstraintCheck)bulkInsertConstraintCheckMode
            };
        }

        private ImportSessionConfiguration CreateImportSessionConfiguration(DatabaseConfiguration configuration, DateTime dateTime, bool isZeroSession)
        {
            // MoniroringPlanId is the container's id, and the bulk limits are copied one to one
            // from BulkImportSettings.
            return new ImportSessionConfiguration
            {
                IsZeroSession = isZeroSession,
                ProductCode = configuration.UploadConfiguration.ProductCode,
                MoniroringPlanId = containerKey.Id,
                MonitoringPlanName = configuration.UploadConfiguration.ContainerName,
                SessionDateTime = dateTime,
                BulkLimits =
                {
                    SubjectOnOjbectBulkCount = configuration.BulkImportSettings.SubjectOnObjectBulkCount,
                    ConfSubjectMembershipBulkCount = configuration.BulkImportSettings.ConfSubjectMembershipBulkCount,
                    ConfSecurityObjectsBulkCount = configuration.BulkImportSettings.ConfSecurityObjectsBulkCount,
                    ConfSecurityAclMaxBulkSize = configuration.BulkImportSettings.ConfSecurityAclMaxBulkSize,
                    ConfSecurityAclBulkCount = configuration.BulkImportSettings.ConfSecurityAclBulkCount,
                    ConfObjectsBulkCount = configuration.BulkImportSettings.ConfObjectsBulkCount,
                    ConfObjectsMaxBulkSize = configuration.BulkImportSettings.ConfObjectsMaxBulkSize,
                }
            };
        }

        protected static string GetConnectionString(ConnectionConfiguration connectionConfiguration)
        {
            bool windowsAuthentication = connectionConfiguration.WindowsAuthentication;
            var database = connectionConfiguration.Database;
            var serverInstance = connectionConfiguration.SqlServerInstance;
            // User and password are nulled under Windows authentication, so the builder gets no
            // SQL credentials.
            var user = windowsAuthentication ? null : connectionConfiguration.UserName;
            var password = windowsAuthentication ? null : connectionConfiguration.Password;
            return ConnectionStringBuilder.Build(serverInstance, database, $"{Strings.ConnectionStringAppNameParameterValue}", user, password);
        }

        protected Action<Action> GetImpersonationContextRunner(ConnectionConfiguration connectionConfiguration)
        {
            return impersonationContextRunner.GetImpersonationContextRunner(connectionConfiguration.WindowsAuthentication, connectionConfiguration.UserName, connectionConfiguration.Password);
        }

        private static bool IsSqlDatabaseUploadMechanismEnabled(ConnectionConfiguration connectionConfiguration)
        {
            // Only the connection's Enabled flag decides whether uploads are on.
            return GetIsEnabled(connectionConfiguration);
        }

        private static bool GetIsEnabled(ConnectionConfiguration connectionConfiguration)
        {
            return connectionConfiguration.Enabled;
        }

        private DbKey CreateDbKey(DatabaseConfiguration configuration)
        {
            return CreateDbKey(configuration.ConnectionConfiguration);
        }

        private DbKey CreateDbKey(ConnectionConfiguration connectionConfiguration)
        {
            return new DbKey(connectionConfiguration.SqlServerInstance, connectionConfiguration.Database);
        }

        /// <summary>
        /// Every overload follows the same pattern: read the configuration, apply the enabled
        /// check, validate the version, then run the action under the operation lock. The lock is
        /// disposed in finally even when the action throws.
        /// </summary>
        private void DoWithParameters(Action<DatabaseConfiguration, ICancellationToken> action, DbOperation dbOperation, ICancellationToken cancellationToken, bool otherworldly)
        {
            var configuration = configurationProvider.Get();
            // True here means skip: the mechanism is disabled and otherworldly is false.
            if (CheckIfMechanismIsEnabled(configuration.ConnectionConfiguration, otherworldly))
                return;
            ValidateDatabase(configuration, cancellationToken);
            var dbLock = new AutoLock<DbKey>(databaseContextLockProvider.Create(dbOperation), CreateDbKey(configuration.ConnectionConfiguration));
            try
            {
                action(configuration, cancellationToken);
            }
            finally
            {
                dbLock.Dispose();
            }
        }

        private void DoWithParameters(Action<DatabaseConfiguration, IZeroSession, ICancellationToken> action, DbOperation dbOperation, ICancellationToken cancellationToken, bool otherworldly)
        {
            var configuration = configurationProvider.Get();
            if (CheckIfMechanismIsEnabled(configuration.ConnectionConfiguration, otherworldly))
                return;
            ValidateDatabase(configuration, cancellationToken);
            // The zero session is fetched after validation, so a failed version check never calls
            // the provider.
            var zeroSession = zeroSessionProvider.Get();
            var dbLock = new AutoLock<DbKey>(databaseContextLockProvider.Create(dbOperation), CreateDbKey(configuration.ConnectionConfiguration));
            try
            {
                action(configuration, zeroSession, cancellationToken);
            }
            finally
            {
                dbLock.Dispose();
            }
        }

        private void DoWithParameters(Action<DatabaseConfiguration, IContainerSessions, ICancellationToken> action, DbOperation dbOperation, ICancellationToken cancellationToken, bool otherworldly)
        {
            var configuration = configurationProvider.Get();
            // The result is discarded, so only the exception path has any effect here.
            // UploadHistoricalSession, the caller of this overload, passes true.
            _ = CheckIfMechanismIsEnabled(configuration.ConnectionConfiguration, otherworldly);
            ValidateDatabase(configuration, cancellationToken);
            var remoteSessions = remoteSessionsProvider.Get();
            var dbLock = new AutoLock<DbKey>(databaseContextLockProvider.Create(dbOperation), CreateDbKey(configuration.ConnectionConfiguration));
            try
            {
                action(configuration, remoteSessions, cancellationToken);
            }
            finally
            {
                dbLock.Dispose();
            }
        }

        private T DoWithParameters<T>(Func<DatabaseConfiguration, ICancellationToken, T> action, DbOperation dbOperation, ICancellationToken cancellationToken, bool otherworldly, T defaultValue)
        {
            var configuration = configurationProvider.Get();
            // Returns early with defaultValue when the mechanism is disabled and otherworldly is
            // false.
            if (CheckIfMechanismIsEnabled(configuration.ConnectionConfiguration, otherworldly))
            {
                return defaultValue;
            }

            ValidateDatabase(configuration, cancellationToken);
            var dbLock = new AutoLock<DbKey>(databaseContextLockProvider.Create(dbOperation), CreateDbKey(configuration.ConnectionConfiguration));
            try
            {
                return action(configuration, cancellationToken);
            }
            finally
            {
                dbLock.Dispose();
            }
        }

        /// <summary>
        /// Returns false when the mechanism is enabled. When it is disabled, this throws if
        /// otherwordly is true and otherwise returns true so the caller skips the operation.
        /// </summary>
        private bool CheckIfMechanismIsEnabled(ConnectionConfiguration connectionConfiguration, bool otherwordly)
        {
            if (!IsSqlDatabaseUploadMechanismEnabled(connectionConfiguration))
            {
                if (otherwordly)
                    throw new DatabaseFacadeResourceNotAvailableException(Strings.NoSqlServerExceptionMessage);
                else
                    return true;
            }
            return false;
        }

        private void SafeInvokeZeroSessionUploadStateChanged()
        {
            // Copying to a local means an unsubscribe on another thread between the null check and
            // the call cannot leave a null delegate to invoke.
            var handler = ZeroSessionUploadStateChanged;
            if (handler == null)
                return;
            handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Collects the source holders for the locked keys. Each rebuilt key must equal a key in
        /// the source, or the indexer throws KeyNotFoundException.
        /// </summary>
        private static IDictionary<ZeroSessionSnapshotKey, ISnapshotHolder> TryLockSnapshots(IDictionary<ZeroSessionSnapshotKey, ISnapshotHolder> zeroSessionSnapshots, Func<ZeroSessionSnapshotKey, bool> canLockSnapshot)
        {
            var result = new Dictionary<ZeroSessionSnapshotKey, ISnapshotHolder>();
            foreach (var zeroSessionSnapshotKey in TryGetLockedSnapshotFilteredKeys(zeroSessionSnapshots, canLockSnapshot))
            {
                result.Add(zeroSessionSnapshotKey, zeroSessionSnapshots[zeroSessionSnapshotKey]);
            }
            return result;
        }

        private static HashSet<ZeroSessionSnapshotKey> TryGetLockedSnapshotFilteredKeys(IDictionary<ZeroSessionSnapshotKey, ISnapshotHolder> zeroSessionSnapshots, Func<ZeroSessionSnapshotKey, bool> canLockSnapshot)
        {
            HashSet<ZeroSessionSnapshotKey> lockedSnapshotFilteredKeys;
            var itemKeyData = GetItemKeyData(zeroSessionSnapshots);
            lockedSnapshotFilteredKeys = new HashSet<ZeroSessionSnapshotKey>();
            foreach (var itemKeyDatum in itemKeyData)
            {
                // The key is rebuilt from the item and its newest collect time. A true result from
                // the synchronizer's TryLock method counts as locked.
                var zeroSessionSnapshotKey = ZeroSessionSnapshotKey.Create(itemKeyDatum.Key, itemKeyDatum.Value.CollectTime());
                if (!canLockSnapshot(zeroSessionSnapshotKey))
                {
                    continue;
                }
                lockedSnapshotFilteredKeys.Add(zeroSessionSnapshotKey);
            }
            return lockedSnapshotFilteredKeys;
        }

        /// <summary>
        /// Keeps the newest CollectTime per ItemKey. An equal or older time is skipped, so the
        /// first of equal times wins. Example: A@10:00, A@12:00 and A@11:00 yield A@12:00.
        /// </summary>
        private static Dictionary<ItemKey, ItemKeyData> GetItemKeyData(IDictionary<ZeroSessionSnapshotKey, ISnapshotHolder> zeroSessionSnapshots)
        {
            var dictionary = new Dictionary<ItemKey, ItemKeyData>();
            foreach (var pair in zeroSessionSnapshots)
            {
                if (dictionary.TryGetValue(pair.Key.ItemKey, out var data))
                {
                    if (data.CollectTime().CompareTo(pair.Key.CollectTime) >= 0)
                        continue;

                    dictionary[pair.Key.ItemKey] = new ItemKeyData(pair.Key.ItemKey.Name, pair.Key.CollectTime);
                    continue;
                }
                dictionary.Add(pair.Key.ItemKey, new ItemKeyData(pair.Key.ItemKey.Name, pair.Key.CollectTime));
            }
            return dictionary;
        }

        /// <summary>
        /// Holds the name and collect time of one item during the newest-snapshot scan.
        /// </summary>
        private sealed class ItemKeyData
        {
            private readonly DateTime collectTime;
            private readonly string name;

            public ItemKeyData(string name, DateTime collectTime)
            {
                this.name = name;
                this.collectTime = collectTime;
            }

            public DateTime CollectTime()
            {
                return collectTime;
            }

            public string Name()
            {
                return name;
            }
        }
    }
}
