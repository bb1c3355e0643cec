/*
 * Runs one container's reporting-database work: reading and uploading the zero session, uploading
 * and deleting historical sessions, checking the schema version and scheduling periodic
 * optimization. Each public entry point goes through a GetResourcesAndRunOperation overload. That
 * overload loads the container configuration and checks that reporting is enabled. It then
 * validates the database version under a Validate lock and runs the operation under a lock for its
 * DbOperation, keyed by server and database. Derived classes supply the importers and the session
 * and database managers, while this class builds their configurations from ContainerConfiguration
 * and routes import errors to ISessionImportHandler instances.
 */
namespace Ellavan.Spa.Common.Sit.Database
{
    using Catalog.ContainerSessions;
    using Catalog.Session;
    using Catalog.SnapshotHolder;
    using Common.Core;
    using Common.Core.Configurations;
    using Common.Core.Configurations.Interfaces;
    using Config;
    using Core.Common;
    using ImpersonationRunner;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Bulk;
    using SessionImportEventHandler;
    using Task;
    using Task.Container;
    using Task.Scheduler;
    using System.Threading;
    using Common.Core.Tasks;
    using Common.Data;
    using global::Common.Logging;
    using DatabaseMaintainer;
    using Provider;
    using Utils;
    using Common.Context;
    using Ellavan.Common.SitLib.Upload.DataBase;
    using Ellavan.Common.SitLib.Upload.Importer;
    using UI;

    /// <summary>
    /// Base for container-specific facades; subclasses implement the AIC operations and the four
    /// factory methods, and this class owns the shared resource-gathering, locking and import
    /// plumbing.
    /// </summary>
    internal abstract class DatabaseFacade : BackgroundTaskManager, IDatabaseFacade, IHistoricalSessionsUploader, IAicSessionsUploader, IBackgroundTaskManager
    {
        /// <summary>
        /// Named in the private constructor from the type's full name and the container id, so each
        /// container's facade logs under its own logger.
        /// </summary>
        protected readonly ILog logger;

        private readonly ITimeouts timeouts;

        protected readonly IParameters parameters;

        /// <summary>
        /// True only while Import is running, which happens only for zero-session uploads;
        /// GetZeroSessionStatus reads it to report RunInProgress without touching the database.
        /// </summary>
        private bool isImportingRunning = false;

        /// <summary>
        /// When true, StartTaskCore schedules no optimize task for this facade.
        /// </summary>
        private readonly bool isCommonDatabase;

        /// <summary>
        /// Raised twice per zero-session import, once after isImportingRunning becomes true and
        /// once after it is reset, so a subscriber calling GetZeroSessionStatus sees RunInProgress
        /// and then the settled status.
        /// </summary>
        public event Action UpdateZeroSessionHandler;

        internal interface ITimeouts
        {
            /// <summary>
            /// Handed to the task scheduler together with the Optimize method when the background
            /// task starts.
            /// </summary>
            TimeSpan OptimizeTimeout { get; }
        }

        /// <summary>
        /// Bundle of dependencies and settings for one container, captured once by the constructor
        /// and read on every operation.
        /// </summary>
        public interface IParameters
        {
            /// <summary>
            /// Used only to build the logger name.
            /// </summary>
            Guid ContainerId { get; }

            IProvider<ContainerConfiguration> ConfigurationProvider { get; }

            IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> ContainersRefreshableProvider { get; }

            /// <summary>
            /// Source of the local zero-session snapshots used by the zero-session upload overload.
            /// </summary>
            IProvider<IContainerSessionsExtended> SitLocalSessionsProvider { get; }

            /// <summary>
            /// Source of the remote historical sessions, looked up by exact session date.
            /// </summary>
            IProvider<IContainerSessions> RemoteSessionsProvider { get; }

            IDatabaseMaintainer DatabaseMaintainer { get; }

            IImpersonationContextRunner ImpersonationContextRunner { get; }

            IBulkManager<BulkInitContext> BulkManager { get; }

            /// <summary>
            /// Locks zero-session snapshots while they are being written to the database and
            /// unlocks them afterwards.
            /// </summary>
            ZeroSessionSnapshotsSynchronizer ZeroSessionSnapshotsSynchronizer { get; }

            /// <summary>
            /// Filters zero-session snapshots down to those still needing upload and records
            /// successful uploads.
            /// </summary>
            CollectionDataStorage CollectionDataStorage { get; }

            IContextCreationPolicy<ISessionImportHandler, IEnumerable<HostItemKey>> ImportZeroSessionHandlerFactory { get; }

            IContextCreationPolicy<ISessionImportHandler, DateTime, IEnumerable<HostItemKey>> ImportHistoricalSessionHandlerFactory { get; }

            /// <summary>
            /// Creates a lock policy per DbOperation; each is then taken for a DbKey through
            /// AutoContextLock.
            /// </summary>
            IContextCreationPolicy<IContextLockPolicy<DbKey>, DbOperation> DatabaseContextLockProvider { get; }

            ITaskScheduler<TaskContext> TaskScheduler { get; }

            IProductInfo ProductInfo { get; }

            CancellationToken CancellationToken { get; }

            ILog Logger { get; }
        }

        /// <summary>
        /// Key under which the optimize job is scheduled and later cancelled.
        /// </summary>
        internal enum TaskContext
        {
            Optimize = 0
        }

        /// <summary>
        /// The chained private constructor runs first, so the logger exists before the fields below
        /// are assigned.
        /// </summary>
        protected DatabaseFacade(IParameters parameters, bool isCommonDatabase, ITimeouts timeouts)
          : this(parameters.ContainerId, parameters.CancellationToken)
        {
            this.timeouts = Throw.IfNullElseReturn(timeouts, nameof(timeouts));
            this.parameters = Throw.IfNullElseReturn(parameters, nameof(parameters));
            this.isCommonDatabase = isCommonDatabase;
        }

        /// <summary>
        /// The logger name has the form "&lt;full type name&gt;, &lt;container id&gt;".
        /// </summary>
        private DatabaseFacade(Guid containerId, CancellationToken cancellationToken)
          : base(cancellationToken)
        {
            logger = LogManager.GetLogger(string.Format("{0}, {1}", typeof(DatabaseFacade).FullName, containerId));
        }

        /// <summary>
        /// Facades for the common database never run the periodic optimize task.
        /// </summary>
        protected override void StartTaskCore()
        {
            if (isCommonDatabase)
            {
                return;
            }

            logger.Info("Start optimizing task");
            // The Optimize method wraps every failure in a log entry, so an error never reaches
            // the scheduler.
            parameters.TaskScheduler.Schedule(Optimize, TaskContext.Optimize, timeouts.OptimizeTimeout);
        }

        /// <summary>
        /// Cancels by the same TaskContext key used to schedule, even when nothing was scheduled
        /// for a common database.
        /// </summary>
        protected override void StopTaskCore(TimeSpan timeout)
        {
            // The timeout argument is not used here; cancellation is requested through the
            // scheduler.
            parameters.TaskScheduler.TryCancel(TaskContext.Optimize);
            logger.Info("Stop optimizing task");
        }

        /// <summary>
        /// Reports RunInProgress, NotUploaded or Completed; a disabled reporting database yields
        /// NotUploaded because the operation's default bool value, false, is returned.
        /// </summary>
        public ZeroSessionUploadStatus GetZeroSessionStatus()
        {
            // Answered from the flag first so that a status request during an upload does not wait
            // on the database lock.
            if (isImportingRunning)
            {
                return ZeroSessionUploadStatus.RunInProgress;
            }

            // Uses the generic overload with throwsOnFailure false, so disabled reporting returns
            // false rather than throwing, while a version mismatch or missing configuration still
            // throws.
            if (!GetResourcesAndRunOperation(IsZeroSessionExists, DbOperation.GetZeroSessionExists, parameters.CancellationToken, false))
            {
                return ZeroSessionUploadStatus.NotUploaded;
            }

            return ZeroSessionUploadStatus.Completed;
        }

        public DateTime GetZeroSessionDateTime()
        {
            // Returns DateTime.MinValue both when reporting is disabled and when the database
            // holds no zero session.
            return GetResourcesAndRunOperation(GetZeroSessionDateTimeFromDb, DbOperation.GetZeroSessionDateTime, parameters.CancellationToken, false, DateTime.MinValue);
        }

        public IEnumerable<DateTime> GetExistingHistoricalSessions()
        {
            // Disabled reporting gives an empty sequence instead of an exception.
            return GetResourcesAndRunOperation(GetExistingHistoricalSessionsFromDb, DbOperation.GetHistoricalSessions, parameters.CancellationToken, false, Enumerable.Empty<DateTime>());
        }

        /// <summary>
        /// Uploads one remote historical session by its date and reports through the out parameter
        /// whether any item or the import as a whole failed.
        /// </summary>
        public void UploadHistoricalSession(DateTime sessionDate, CancellationToken token, out bool hasUploadFailures)
        {
            // Starts as true so that an exception thrown before the inner upload assigns it is
            // still reported as a failure through the finally block.
            var hasFailures = true;
            try
            {
                // The explicitly typed delegate binds to the overload that also fetches remote
                // sessions; that overload keeps its default throwsOnFailure of true.
                GetResourcesAndRunOperation(delegate (ContainerConfiguration containerConfiguration, IContainerSessions sessions, CancellationToken localToken)
                {
                    UploadHistoricalSession(containerConfiguration, sessions, sessionDate, localToken, out hasFailures);
                }, DbOperation.UploadHistoricalSession, token);
            }
            finally
            {
                // Assigned in finally so the out value is set even when the upload throws.
                hasUploadFailures = hasFailures;
            }
        }

        public void DeleteHistoricalSession(DateTime sessionDate, CancellationToken token)
        {
            // Passing true selects the two-parameter overload that throws when reporting is
            // disabled.
            GetResourcesAndRunOperation(delegate (ContainerConfiguration containerConfiguration, CancellationToken localToken)
            {
                DeleteSession(containerConfiguration, sessionDate, localToken);
            }, DbOperation.DeleteHistoricalSession, token, true);
        }

        public void UploadZeroSession()
        {
            // Selects the IContainerSessionsExtended overload with throwsOnFailure false, so a
            // disabled database makes the upload return without work.
            GetResourcesAndRunOperation(UploadZeroSessionToDb, DbOperation.UploadZeroSession, parameters.CancellationToken, false);
        }

        public abstract void UploadAicSession();

        public abstract void DeleteAicHosts(IEnumerable<string> aicHostIds);

        /// <summary>
        /// Importer for a complete historical session; the caller wires its error event to a
        /// handler before calling Import.
        /// </summary>
        protected abstract IImport GetFullImporter(ImportSessionConfiguration importConfiguration,
                                                   DbConnectionConfiguration connection,
                                                   ImportTask<ISnapshotHolder> importTask,
                                                   IBulkInitiator bulkInitiator,
                                                   CancellationToken token);

        /// <summary>
        /// Importer used for the zero session; it also receives the id and hidden-object limits
        /// from IncrementalImportConfiguration.
        /// </summary>
        protected abstract IImport GetIncrementalImporter(ImportSessionConfiguration importConfiguration,
                                                          IncrementalImportConfiguration incrementalConfiguration,
                                                          DbConnectionConfiguration connection,
                                                          ImportTask<ISnapshotHolder> importTask,
                                                          IBulkInitiator bulkInitiator,
                                                          CancellationToken token);

        /// <summary>
        /// Returns a disposable manager; every caller here disposes it with a using block right
        /// after one or two calls.
        /// </summary>
        protected abstract IConfSessionManager GetSessionManager(ContainerConfiguration containerConfiguration,
                                                                 CancellationToken token,
                                                                 ILog log,
                                                                 IParameters facadeParameters);

        /// <summary>
        /// Callers here always ask for DeadlockPriorityLevel.Low, for the version check and for
        /// optimization.
        /// </summary>
        protected abstract IConfDbManager GetDbManager(ContainerConfiguration containerConfiguration,
                                                       CancellationToken token,
                                                       DeadlockPriorityLevel deadlockPriority,
                                                       ILog log,
                                                       IParameters facadeParameters);

        /// <summary>
        /// Scheduled callback; every exception, cancellation included, is logged and swallowed so
        /// one failed run does not break the scheduled task.
        /// </summary>
        private void Optimize(CancellationToken token)
        {
            try
            {
                OptimizeDatabase(token);
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("Optimization database failed.{0}Details: {1}", Environment.NewLine, ex));
            }
        }

        private void OptimizeDatabase(CancellationToken token)
        {
            // With three arguments this binds to the overload without throwsOnFailure, so disabled
            // reporting turns an optimize run into a silent no-op.
            GetResourcesAndRunOperation(ExecuteOptimizeDatabase, DbOperation.Optimize, token);
        }

        /// <summary>
        /// A zero session exists when the stored date is anything other than DateTime.MinValue, the
        /// value that marks its absence.
        /// </summary>
        private bool IsZeroSessionExists(ContainerConfiguration containerConfiguration, CancellationToken token)
        {
            using (var sessionManager = GetSessionManager(containerConfiguration, token, logger, parameters))
            {
                var zeroSessionDateTime = sessionManager.GetZeroSessionDateTime();
                return !zeroSessionDateTime.Equals(DateTime.MinValue);
            }
        }

        private DateTime GetZeroSessionDateTimeFromDb(ContainerConfiguration containerConfiguration, CancellationToken token)
        {
            using (var sessionManager = GetSessionManager(containerConfiguration, token, logger, parameters))
            {
                return sessionManager.GetZeroSessionDateTime();
            }
        }

        /// <summary>
        /// Returns the dates of the available sessions followed by the zero-session date, if one is
        /// stored.
        /// </summary>
        private IEnumerable<DateTime> GetExistingHistoricalSessionsFromDb(ContainerConfiguration containerConfiguration, CancellationToken token)
        {
            IEnumerable<DateTime> historicalSessions;
            using (var sessionManager = GetSessionManager(containerConfiguration, token, logger, parameters))
            {
                historicalSessions = sessionManager
                    .GetAvailableSessionCollection()
                    .Select(session => session.SessionDate);

                var zeroSessionDateTime = sessionManager.GetZeroSessionDateTime();
                // DateTime.MinValue means no zero session, so nothing is appended; otherwise the
                // zero-session date is added after the historical dates.
                if (zeroSessionDateTime.CompareTo(DateTime.MinValue) != 0)
                {
                    historicalSessions = historicalSessions.Concat(zeroSessionDateTime.ToEnumerable());
                }
            }

            return historicalSessions;
        }

        /// <summary>
        /// Called inside the operation lock; throws ArgumentException when the date has no exact
        /// match among the remote sessions, and does nothing when the session has no items.
        /// </summary>
        private void UploadHistoricalSession(ContainerConfiguration containerConfiguration,
                                      IContainerSessions containerSessions,
                                      DateTime sessionDate,
                                      CancellationToken token,
                                      out bool hasUploadFailures)
        {
            // Cleared first so an empty session, which skips the import, counts as success.
            hasUploadFailures = false;
            ISession session;
            if (!TryGetSessionFromContainer(sessionDate, containerSessions, out session))
            {
                throw new ArgumentException(string.Format("Session with specified date '{0}' is not in remote session repository", sessionDate));
            }

            if (session.Items.Count > 0)
            {
                IDictionary<SnapshotKey, ISnapshotHolder> seesionItems = session.Items;
                // The session's own item values become the existing-item list, in contrast to the
                // zero-session path, which uses every configured item.
                var import = CreateImportTask(seesionItems, seesionItems.Keys.Select(snapshotKey => snapshotKey.ItemValue));


                var importConfiguration = CreateImportSessionConfiguration(containerConfiguration, sessionDate);

                var connection = CreateHistoricalSessionDatabaseConnectionConfiguration(containerConfiguration);
                var bulkInitiator = GetBulkInitiator(containerConfiguration.ReportingSettings);
                // Historical sessions always get the full importer with the historical deadlock
                // retry settings.
                var importer = GetFullImporter(importConfiguration, connection, import, bulkInitiator, token);

                // Called directly rather than through Import, so isImportingRunning and
                // UpdateZeroSessionHandler are untouched, and with throwsOnFailure true so a
                // general import error propagates after the handler is told.
                ImportWithExceptionsHandling(importer,
                        parameters.ImportHistoricalSessionHandlerFactory.Create(sessionDate, CreateHostItemKeys(session.Items.Keys, containerConfiguration)),
                        out hasUploadFailures,
                        true);
            }
        }

        /// <summary>
        /// Tags each snapshot key with this container's id so handlers can identify the host items
        /// involved.
        /// </summary>
        private IEnumerable<HostItemKey> CreateHostItemKeys(ICollection<SnapshotKey> snapshotKeys, ContainerConfiguration containerConfiguration)
        {
            return snapshotKeys.Select(snapshotKey => new HostItemKey
            {
                ContainerId = containerConfiguration.Id,
                ItemId = snapshotKey.ItemId,
                ItemValue = snapshotKey.ItemValue
            });
        }

        private void UploadZeroSessionToDb(ContainerConfiguration containerConfiguration, IContainerSessionsExtended containerSessions, CancellationToken token)
        {
            UploadZeroSessionCore(containerConfiguration, containerSessions, token);
        }

        private void DeleteSession(ContainerConfiguration containerConfiguration, DateTime sessionDate, CancellationToken token)
        {
            using (var sessionManager = GetSessionManager(containerConfiguration, token, logger, parameters))
            {
                sessionManager.DeleteSession(new Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting.ConfRepSession
                {
                    SessionDate = sessionDate
                });
            }
        }

        /// <summary>
        /// Uploads the zero-session snapshots that are still pending, records them as uploaded on
        /// success and unlocks them in finally whatever the outcome.
        /// </summary>
        private void UploadZeroSessionCore(ContainerConfiguration containerConfiguration, IContainerSessionsExtended containerSessions, CancellationToken token)
        {
            // Kept outside the try so that finally knows whether any snapshots were obtained and
            // locked.
            IDictionary<SnapshotKey, ISnapshotHolder> snapshotsToUpload = null;
            try
            {
                snapshotsToUpload = GetZeroSessionSnapshots(containerSessions);
                // When nothing is pending no import runs and no handler is created, but finally
                // still unlocks the empty set.
                if (snapshotsToUpload.Count > 0)
                {
                    var importTask = CreateImportTask(snapshotsToUpload,
                        containerConfiguration.ItemConfigurationMap.Keys.Select(hostItemKey => hostItemKey.ItemValue));

                    logger.Info(importTask);
                    // The session time is the latest snapshot time among all zero-session keys;
                    // with snapshots at 10:00 and 10:05 the import is stamped 10:05.
                    var importConfiguration = CreateZeroSessionImportSessionConfiguration(containerConfiguration, containerSessions.ZeroSession.Items.Keys.Max(snapshotKey => snapshotKey.Time));
                    // Only the zero-session path builds an incremental configuration, since the
                    // historical path uses the full importer.
                    var incrementalconfiguration = CreateIncrementalImportConfiguration(containerConfiguration.DatabaseSettings);
                    var connection = CreateZeroSessionDatabaseConnectionConfiguration(containerConfiguration);
                    var bulkInitiator = GetBulkInitiator(containerConfiguration.ReportingSettings);
                    var importer = GetIncrementalImporter(importConfiguration, incrementalconfiguration, connection, importTask, bulkInitiator, token);

                    bool hasImportFailures;
                    // Runs with throwsOnFailure false, so a general import error is reported to
                    // the handler and swallowed. The snapshots below are then not recorded as
                    // uploaded.
                    Import(importer,
                            parameters.ImportZeroSessionHandlerFactory.Create(CreateHostItemKeys(containerSessions.ZeroSession.Items.Keys, containerConfiguration)),
                            out hasImportFailures,
                            false);

                    // Records what was uploaded so the next GetSnapshotsToUpload call can skip
                    // these snapshots. It runs only if Import returned without throwing and
                    // reported no failures.
                    if (!hasImportFailures)
                    {
                        parameters.CollectionDataStorage.UploadSnapshots(snapshotsToUpload,
                                                                         containerConfiguration.ItemConfigurationMap.Keys.Select(hostItemKey => hostItemKey.ItemId));
                    }
                }
            }
            finally
            {
                // Null only if GetZeroSessionSnapshots threw before returning; in that case there
                // is no returned set to unlock here.
                if (snapshotsToUpload != null)
                {
                    UnlockSnapshotsAfterUploading(snapshotsToUpload);
                }
            }
        }

        /// <summary>
        /// Takes the Validate lock for this server and database, then lets the maintainer decide
        /// from ValidateDatabasePeriod and the operation name whether the version check runs now.
        /// </summary>
        protected void ValidateDatabaseCore(ContainerConfiguration containerConfiguration, CancellationToken token)
        {
            var dbKey = GetDbKeyCore(containerConfiguration.ReportingSettings);
            // This lock is released before the caller takes its own operation lock, so the two
            // locks are never held together.
            using (new AutoContextLock<DbKey>(parameters.DatabaseContextLockProvider.Create(DbOperation.Validate), dbKey))
            {
                parameters.DatabaseMaintainer.ExecuteIfTimeExceed(DbOperation.Validate.ToString(),
                    dbKey,
                    containerConfiguration.DatabaseSettings.ValidateDatabasePeriod,
                    () => ValidateDatabase(containerConfiguration, token));
            }
        }

        /// <summary>
        /// Compares the database's schema version with the one the configuration expects; for
        /// example, an expected version of 5 against a stored 4 throws, and the calling operation
        /// never runs.
        /// </summary>
        private void ValidateDatabase(ContainerConfiguration containerConfiguration, CancellationToken token)
        {
            int databaseVersion;
            using (var sessionManager = GetDbManager(containerConfiguration,
                                                       token,
                                                       DeadlockPriorityLevel.Low,
                                                       logger,
                                                       parameters))
            {
                databaseVersion = sessionManager.GetDbVersion();
            }

            if (containerConfiguration.ReportingSettings.DatabaseVersion != databaseVersion)
            {
                // Raised before the caller's operation lock is taken, so a version mismatch stops
                // every operation for this container.
                throw new DatabaseFacadeResourceNotAvailableException(Common.Properties.Resources.MessageIncorrectSrsDatabaseVersion);
            }

            logger.Info(string.Format("{0} {1}", Common.Properties.Resources.LogMessageDatabaseVersionSuccessful, databaseVersion));
        }

        /// <summary>
        /// Runs under the caller's Optimize lock; the maintainer uses OptimizeDatabasePeriod and
        /// the same DbKey to decide whether optimization is due.
        /// </summary>
        private void ExecuteOptimizeDatabase(ContainerConfiguration containerConfiguration, CancellationToken token)
        {
            var dbKey = GetDbKey(containerConfiguration);
            parameters.DatabaseMaintainer.ExecuteIfTimeExceed(DbOperation.Optimize.ToString(),
                dbKey,
                containerConfiguration.DatabaseSettings.OptimizeDatabasePeriod,
                () => ExecuteOptimizeDatabaseCore(containerConfiguration, token));
        }

        private void ExecuteOptimizeDatabaseCore(ContainerConfiguration containerConfiguration, CancellationToken token)
        {
            using (var sessionManager = GetDbManager(
                containerConfiguration,
                token,
                DeadlockPriorityLevel.Low,
                logger,
                parameters))
            {
                sessionManager.OptimizeDatabase();
            }
        }

        /// <summary>
        /// Marks the configuration as a zero session, so the import treats it differently from a
        /// historical one.
        /// </summary>
        private ImportSessionConfiguration CreateZeroSessionImportSessionConfiguration(ContainerConfiguration containerConfiguration, DateTime sessionDateTime)
        {
            return CreateImportSessionConfiguration(containerConfiguration, sessionDateTime, true);
        }

        /// <summary>
        /// Returns the snapshots that are both locked for upload and still pending in
        /// CollectionDataStorage; any locked snapshot dropped by the storage filter is unlocked at
        /// once.
        /// </summary>
        private IDictionary<SnapshotKey, ISnapshotHolder> GetZeroSessionSnapshots(IContainerSessionsExtended containerSessions)
        {
            // The synchronizer's lock attempt is passed in as the per-key predicate for choosing
            // snapshot holders.
            var snapshotsToUpload = SessionHelper.GetLastSnapshotsHolders(
                containerSessions.ZeroSession.Items,
                key => parameters.ZeroSessionSnapshotsSynchronizer.TryLockSnapshotForUploadingToDatabase(key));
            var snapshotsToUploadFiltered = parameters.CollectionDataStorage.GetSnapshotsToUpload(snapshotsToUpload);

            // Walks the locked set rather than the filtered one, so snapshots the storage already
            // considers uploaded do not stay locked.
            foreach (var snapshot in snapshotsToUpload)
            {
                if (!snapshotsToUploadFiltered.ContainsKey(snapshot.Key))
                {
                    parameters.ZeroSessionSnapshotsSynchronizer.UnlockSnapshotAfterUploadingToDatabase(snapshot.Key);
                }
            }

            return snapshotsToUploadFiltered;
        }


        /// <summary>
        /// Copies the three incremental limits straight from DatabaseSettings with no defaults or
        /// checks applied.
        /// </summary>
        private IncrementalImportConfiguration CreateIncrementalImportConfiguration(DatabaseSettings databaseSettings)
        {
            var incrementalConfiguration = new IncrementalImportConfiguration
            {
                MaxDatabaseIdValue = databaseSettings.MaxDatabaseIdValue,
                HiddenSiteCollectionsCountDivisor = databaseSettings.HiddenSiteCollectionsCountDivisor,
                HiddenObjectsMaxCount = databaseSettings.HiddenObjectsMaxCount
            };
            return incrementalConfiguration;
        }

        /// <summary>
        /// Unlocks each given snapshot key; protected so subclasses can release snapshots they
        /// locked in the same way.
        /// </summary>
        protected void UnlockSnapshotsAfterUploading(IDictionary<SnapshotKey, ISnapshotHolder> snapshotsToUpload)
        {
            foreach (var snapshot in snapshotsToUpload)
            {
                parameters.ZeroSessionSnapshotsSynchronizer.UnlockSnapshotAfterUploadingToDatabase(snapshot.Key);
            }
        }

        /// <summary>
        /// The zero-session connection uses the zero-session deadlock retry settings.
        /// </summary>
        private DbConnectionConfiguration CreateZeroSessionDatabaseConnectionConfiguration(ContainerConfiguration containerConfiguration)
        {
            return CreateDatabaseConnectionConfiguration(containerConfiguration.ReportingSettings,
                                                         containerConfiguration.DatabaseSettings,
                                                         true);
        }

        /// <summary>
        /// The historical connection uses the historical deadlock retry settings.
        /// </summary>
        private DbConnectionConfiguration CreateHistoricalSessionDatabaseConnectionConfiguration(ContainerConfiguration containerConfiguration)
        {
            return CreateDatabaseConnectionConfiguration(containerConfiguration.ReportingSettings,
                                                         containerConfiguration.DatabaseSettings,
                                                         false);
        }

        private ImportSessionConfiguration CreateImportSessionConfiguration(ContainerConfiguration containerConfiguration, DateTime sessionDateTime)
        {
            return CreateImportSessionConfiguration(containerConfiguration, sessionDateTime, false);
        }

        /// <summary>
        /// Lookup by exact DateTime key, so a date that differs by any tick from the stored session
        /// date is not found.
        /// </summary>
        private bool TryGetSessionFromContainer(DateTime sessionDateTime, IContainerSessions containerSessions, out ISession session)
        {
            return containerSessions.Items.TryGetValue(sessionDateTime, out session);
        }

        /// <summary>
        /// One bulk initiator per server and database pair, obtained from the shared bulk manager.
        /// </summary>
        protected IBulkInitiator GetBulkInitiator(ReportingSettings reportingSettings)
        {
            var database = reportingSettings.Database;
            var server = reportingSettings.SqlServerInstance;

            return parameters.BulkManager.GetBulkInitiator(new BulkInitContext(server, database));
        }

        /// <summary>
        /// Wraps ImportWithExceptionsHandling with the in-progress flag and the before-and-after
        /// event, restoring the flag in finally even when the import throws.
        /// </summary>
        private void Import(IImport importer, ISessionImportHandler importHandler, out bool hasUploadFailures, bool throwsOnFailure = true)
        {
            isImportingRunning = true;

            try
            {
                // Raised after the flag is set, so subscribers asking for the status at this point
                // see RunInProgress.
                UpdateZeroSessionHandler?.Invoke();
                ImportWithExceptionsHandling(importer, importHandler, out hasUploadFailures, throwsOnFailure);
            }
            finally
            {
                isImportingRunning = false;
                // Raised after the flag is cleared, so the second notification reflects the
                // finished state.
                UpdateZeroSessionHandler?.Invoke();
            }
        }

        /// <summary>
        /// Connects the handler to per-item errors, runs the import, and turns the outcome into the
        /// out flag or an exception.
        /// </summary>
        private void ImportWithExceptionsHandling(IImport importer, ISessionImportHandler importHandler, out bool hasUploadFailures, bool throwsOnFailure)
        {
            // Item-level errors arrive through this event and mark the handler as failed without
            // stopping the import.
            importer.ImportErrorEvent += importHandler.OnItemOperationFailed;

            try
            {
                importer.Import();

                // Success is reported only when no item error was recorded during the import.
                if (!importHandler.Failed)
                {
                    importHandler.OnOperationSucceded();
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // The handler learns of a general failure before the exception is rethrown or
                // swallowed.
                importHandler.OnCommonOperationFailed(ex);

                if (throwsOnFailure)
                {
                    throw;
                }

                // A swallowed general failure counts as an upload failure.
                hasUploadFailures = true;
                return;
            }

            // Reached after success or after item failures.
            hasUploadFailures = importHandler.Failed;
        }

        /// <summary>
        /// Builds the importer input keyed by item value; ToDictionary throws ArgumentException if
        /// two snapshot keys share an ItemValue.
        /// </summary>
        private ImportTask<ISnapshotHolder> CreateImportTask(IDictionary<SnapshotKey, ISnapshotHolder> snapshotsToUpload, IEnumerable<string> existingItemList)
        {
            var import = new ImportTask<ISnapshotHolder>();
            var importList = import.ImportList;
            var zeroFile = snapshotsToUpload.ToDictionary(pair => pair.Key.ItemValue, pair => pair.Value);
            importList.AddRange(zeroFile);
            // Items named here are added to ExistingItemList whether or not they have a snapshot
            // in the import list.
            foreach (var item in existingItemList)
            {
                import.ExistingItemList.Add(item);
            }

            return import;
        }

        /// <summary>
        /// Builds the base connection settings, then attaches the retry count and delay that match
        /// the session kind.
        /// </summary>
        private DbConnectionConfiguration CreateDatabaseConnectionConfiguration(ReportingSettings reportingSettings, DatabaseSettings databaseSettings, bool isZeroSession)
        {
            var configuration = CreateDatabaseConnectionConfiguration(reportingSettings,
                                                                      databaseSettings.ConnectionTimeout,
                                                                      databaseSettings.OperationTimeout,
                                                                      databaseSettings.BulkInsertConstraintCheckMode);

            // For isZeroSession true the zero-session retry count and delay are used; otherwise
            // the historical ones.
            var deadLockRetryConfiguration = isZeroSession ?
                databaseSettings.DeadLockRetrySettings.ZeroSessionConfiguration :
                databaseSettings.DeadLockRetrySettings.HistoricalSessionConfiguration;

            configuration.DeadlockRetryConfiguration = new Ellavan.Common.SitLib.Upload.DeadlockRetryConfiguration(deadLockRetryConfiguration.Count, deadLockRetryConfiguration.Delay);
            return configuration;
        }

        /// <summary>
        /// The connection string and impersonation runner are both derived from the reporting
        /// settings.
        /// </summary>
        private DbConnectionConfiguration CreateDatabaseConnectionConfiguration(ReportingSettings reportingSettings, int connectionTimeout, int operationTimeout, int bulkInsertConstraintCheckMode)
        {
            var configuration = new DbConnectionConfiguration
            {
                ConnectionString = GetConnectionString(reportingSettings),
                ConnectionTimeout = connectionTimeout,
                ImpersonationContextRunner = GetImpersonationContextRunner(reportingSettings),
                OperationTimeout = operationTimeout,
                BulkInsertConstraintCheckMode = (ConstraintCheck)bulkInsertConstraintCheckMode
            };
            return configuration;
        }

        /// <summary>
        /// Fills the import session from the container configuration, with isZeroSession
        /// distinguishing the two upload paths.
        /// </summary>
        private ImportSessionConfiguration CreateImportSessionConfiguration(ContainerConfiguration containerConfiguration, DateTime sessionDateTime, bool isZeroSession)
        {
            var importConfiguration = new ImportSessionConfiguration
            {
                IsZeroSession = isZeroSession,
                ProductCode = parameters.ProductInfo.SubProductCode,
                MoniroringPlanId = new Guid(containerConfiguration.Id),
                MonitoringPlanName = containerConfiguration.Name,
                SessionDateTime = sessionDateTime,
                BulkLimits = {
                    SubjectOnOjbectBulkCount = containerConfiguration.DatabaseSettings.BulkImportSettings.SubjectOnObjectBulkCount,
                    ConfSubjectMembershipBulkCount = containerConfiguration.DatabaseSettings.BulkImportSettings.ConfSubjectMembershipBulkCount,
                    ConfSecurityObjectsBulkCount = containerConfiguration.DatabaseSettings.BulkImportSettings.ConfSecurityObjectsBulkCount,
                    ConfSecurityAclMaxBulkSize = containerConfiguration.DatabaseSettings.BulkImportSettings.ConfSecurityAclMaxBulkSize,
                    ConfSecurityAclBulkCount = containerConfiguration.DatabaseSettings.BulkImportSettings.ConfSecurityAclBulkCount,
                    ConfObjectsBulkCount = containerConfiguration.DatabaseSettings.BulkImportSettings.ConfObjectsBulkCount,
                    ConfObjectsMaxBulkSize = containerConfiguration.DatabaseSettings.BulkImportSettings.ConfObjectsMaxBulkSize,
                    ConfObjectsRisksBulkCount = containerConfiguration.DatabaseSettings.BulkImportSettings.ConfObjectsRisksBulkCount
                }
            };
            return importConfiguration;
        }

        /// <summary>
        /// With Windows authentication the user name and password are passed as null, so only
        /// integrated credentials are used; SQL authentication passes both.
        /// </summary>
        protected static string GetConnectionString(ReportingSettings reportingSettings)
        {
            var database = reportingSettings.Database;
            var server = reportingSettings.SqlServerInstance;
            var windowsAuthorization = reportingSettings.WindowsAuthentication;

            var userName = windowsAuthorization ? null : reportingSettings.UserName;
            var password = windowsAuthorization ? null : reportingSettings.Password;

            // The connection string carries a fixed application name along with server and
            // database.
            var connectionString = ConnectionStringBuilder.Build(server, database, "Sys.Security.Reporting.NetProject", userName, password);

            return connectionString;
        }

        /// <summary>
        /// Returns a wrapper that runs an action under the impersonation chosen from the
        /// authentication mode and credentials.
        /// </summary>
        protected Action<Action> GetImpersonationContextRunner(ReportingSettings reportingSettings)
        {
            return parameters.ImpersonationContextRunner.GetImpersonationContextRunner(reportingSettings.WindowsAuthentication,
                                                                                       reportingSettings.UserName,
                                                                                       reportingSettings.Password);
        }

        /// <summary>
        /// Reporting disabled in the settings means every database operation for this container is
        /// skipped or refused.
        /// </summary>
        private static bool IsDatabaseDisabled(ContainerConfiguration containerConfiguration)
        {
            return !IsReporingEnabled(containerConfiguration.ReportingSettings);
        }

        private static bool IsReporingEnabled(ReportingSettings reportingSettings)
        {
            return reportingSettings.Enabled;
        }

        private DbKey GetDbKey(ContainerConfiguration containerConfiguration)
        {
            return GetDbKeyCore(containerConfiguration.ReportingSettings);
        }

        /// <summary>
        /// The same server and database pair keys the Validate lock, the operation locks and the
        /// maintainer's timing, so facades pointing at the same database share them.
        /// </summary>
        protected DbKey GetDbKeyCore(ReportingSettings reportingSettings)
        {
            return new DbKey(reportingSettings.SqlServerInstance, reportingSettings.Database);
        }

        /// <summary>
        /// Runs an operation under its database lock after the configuration, enabled and version
        /// checks; throws when the configuration provider has no value.
        /// </summary>
        protected void GetResourcesAndRunOperation(Action<ContainerConfiguration, CancellationToken> operation, DbOperation contextLockKey, CancellationToken token, bool throwsOnFailure = true)
        {
            var containerConfiguration = parameters.ConfigurationProvider.GetOrThrowResourceUnavailableException(Common.Properties.Resources.MessageContainerSettingsUnavailable);

            CheckIfDatabaseDisabled(containerConfiguration, throwsOnFailure);
            ValidateDatabaseCore(containerConfiguration, token);

            var dbKey = GetDbKeyCore(containerConfiguration.ReportingSettings);
            using (new AutoContextLock<DbKey>(parameters.DatabaseContextLockProvider.Create(contextLockKey), dbKey))
            {
                operation(containerConfiguration, token);
            }
        }

        /// <summary>
        /// Variant used when the caller passes no flag: disabled reporting returns quietly without
        /// running the operation.
        /// </summary>
        protected void GetResourcesAndRunOperation(Action<ContainerConfiguration, CancellationToken> operation, DbOperation contextLockKey, CancellationToken token)
        {
            var containerConfiguration = parameters.ConfigurationProvider.GetOrThrowResourceUnavailableException(Common.Properties.Resources.MessageContainerSettingsUnavailable);
            if (CheckIfDatabaseDisabled(containerConfiguration, false))
            {
                return;
            }
            ValidateDatabaseCore(containerConfiguration, token);

            var dbKey = GetDbKeyCore(containerConfiguration.ReportingSettings);
            using (new AutoContextLock<DbKey>(parameters.DatabaseContextLockProvider.Create(contextLockKey), dbKey))
            {
                operation(containerConfiguration, token);
            }
        }

        /// <summary>
        /// Also fetches local zero sessions, after validation and before the lock; a missing
        /// session store throws, while disabled reporting returns when throwsOnFailure is false.
        /// </summary>
        protected void GetResourcesAndRunOperation(Action<ContainerConfiguration, IContainerSessionsExtended, CancellationToken> operation, DbOperation contextLockKey, CancellationToken token, bool throwsOnFailure = true)
        {
            var containerConfiguration = parameters.ConfigurationProvider.GetOrThrowResourceUnavailableException(Common.Properties.Resources.MessageContainerSettingsUnavailable);

            if (CheckIfDatabaseDisabled(containerConfiguration, throwsOnFailure))
            {
                return;
            }
            ValidateDatabaseCore(containerConfiguration, token);

            // Looked up only after the version check passes, so a wrong schema version is reported
            // ahead of a missing session store.
            var zeroSessions = parameters.SitLocalSessionsProvider.GetOrThrowResourceUnavailableException
                (Common.Properties.Resources.StorageOfMonitoringResultsNotAvailable);

            var dbKey = GetDbKeyCore(containerConfiguration.ReportingSettings);
            using (new AutoContextLock<DbKey>(parameters.DatabaseContextLockProvider.Create(contextLockKey), dbKey))
            {
                operation(containerConfiguration, zeroSessions, token);
            }
        }

        /// <summary>
        /// AIC variant for subclasses; the operation takes no token and disabled reporting always
        /// throws.
        /// </summary>
        protected void GetAicResourcesAndRunOperation(Action<ContainerConfiguration> operation, DbOperation contextLockKey, CancellationToken token)
        {
            var containerConfiguration = parameters.ConfigurationProvider.GetOrThrowResourceUnavailableException(Common.Properties.Resources.MessageContainerSettingsUnavailable);

            CheckIfDatabaseDisabled(containerConfiguration, true);
            ValidateDatabaseCore(containerConfiguration, token);

            var dbKey = GetDbKeyCore(containerConfiguration.ReportingSettings);
            using (new AutoContextLock<DbKey>(parameters.DatabaseContextLockProvider.Create(contextLockKey), dbKey))
            {
                operation(containerConfiguration);
            }
        }

        /// <summary>
        /// Also fetches the remote sessions after validation and passes them to the operation
        /// inside the lock.
        /// </summary>
        protected void GetResourcesAndRunOperation(Action<ContainerConfiguration, IContainerSessions, CancellationToken> operation, DbOperation contextLockKey, CancellationToken token, bool throwsOnFailure = true)
        {
            var containerConfiguration = parameters.ConfigurationProvider.GetOrThrowResourceUnavailableException(Common.Properties.Resources.MessageContainerSettingsUnavailable);
            CheckIfDatabaseDisabled(containerConfiguration, throwsOnFailure);
            ValidateDatabaseCore(containerConfiguration, token);
            var containerSessions = parameters.RemoteSessionsProvider.GetOrThrowResourceUnavailableException(Common.Properties.Resources.MessageSitContainerNotAvailable);
            var dbKey = GetDbKeyCore(containerConfiguration.ReportingSettings);
            using (new AutoContextLock<DbKey>(parameters.DatabaseContextLockProvider.Create(contextLockKey), dbKey))
            {
                operation(containerConfiguration, containerSessions, token);
            }
        }

        /// <summary>
        /// Returns defaultValueOnFailure when reporting is disabled and throwsOnFailure is false;
        /// otherwise the operation's result, computed inside the lock.
        /// </summary>
        protected T GetResourcesAndRunOperation<T>(Func<ContainerConfiguration, CancellationToken, T> operation, DbOperation contextLockKey, CancellationToken token, bool throwsOnFailure = true, T defaultValueOnFailure = default)
        {
            var containerConfiguration = parameters.ConfigurationProvider.GetOrThrowResourceUnavailableException(Common.Properties.Resources.MessageContainerSettingsUnavailable);

            if (CheckIfDatabaseDisabled(containerConfiguration, throwsOnFailure))
            {
                return defaultValueOnFailure;
            }
            ValidateDatabaseCore(containerConfiguration, token);

            var dbKey = GetDbKeyCore(containerConfiguration.ReportingSettings);
            using (new AutoContextLock<DbKey>(parameters.DatabaseContextLockProvider.Create(contextLockKey), dbKey))
            {
                return operation(containerConfiguration, token);
            }
        }

        /// <summary>
        /// Returns false when reporting is enabled; when it is disabled, either throws or returns
        /// true, depending on throwsOnFailure.
        /// </summary>
        protected bool CheckIfDatabaseDisabled(ContainerConfiguration containerConfiguration, bool throwsOnFailure)
        {
            if (!IsDatabaseDisabled(containerConfiguration))
            {
                return false;
            }

            if (throwsOnFailure)
            {
                // Raised with the reporting-disabled message resource so callers can tell this
                // case apart from a version mismatch.
                throw new DatabaseFacadeResourceNotAvailableException(Common.Properties.Resources.MessageReportingDisabled);
            }

            return true;
        }
    }
}
