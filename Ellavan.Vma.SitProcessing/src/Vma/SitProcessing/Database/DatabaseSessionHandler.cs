/*
 * Connects the container's reporting database settings to the session library. The constructor
 * builds one connection string and impersonation runner and hands them to a ConfSessionManager,
 * which lists, dates and deletes sessions. UploadSession reads each snapshot through a shared,
 * lazily created SitObjectHandler and checks its scope name. It then analyzes the snapshot's
 * records into a SitSession and passes that to a new SitImporter built on the same
 * DatabaseAccessHelper. Each call that accepts a caller token attaches it to the shared
 * CancellationTokenWrapper for the call's duration and detaches it in a finally block.
 */
using Ellavan.Common.SitLib.Management.Database;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.SitProcessing.Snapshot;
using Ellavan.Vma.SitProcessing.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ellavan.Vma.SitProcessing.Database
{
    public class DatabaseSessionHandler : IDatabaseSessionHandler, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Chains to the two-argument constructor, so the session manager is fully built before the
        /// status updater is stored; with the other overload every status update call is skipped.
        /// </summary>
        public DatabaseSessionHandler(Ellavan.AuditCoreHelpers.ConfigurationDataModel.CommonContainerConfiguration configuration, CancellationTokenWrapper cancellationToken, StatusUpdater statusUpdater)
            : this(configuration, cancellationToken)
        {
            statusUpdater_ = statusUpdater;
        }

        public DatabaseSessionHandler(Ellavan.AuditCoreHelpers.ConfigurationDataModel.CommonContainerConfiguration configuration, CancellationTokenWrapper cancellationToken)
        {
            // The container id is turned back into a Guid for the session manager, so its string
            // form must be one that new Guid accepts or the constructor throws FormatException.
            moId = configuration.AuditSystemSettings.ContainerId.ToString();
            moName = configuration.AuditSystemSettings.ContainerName;
            cancellationToken_ = cancellationToken;

            Ellavan.Common.SitLib.Upload.Importer.DbConnectionConfiguration dbConnectionConfiguration = new Ellavan.Common.SitLib.Upload.Importer.DbConnectionConfiguration();

            var reportingConfiguration = configuration.ReportingSettings;
            // The helper is kept for the object's lifetime: it supplies the connection string and
            // impersonation runner here, is handed to every SitImporter created by UploadSession,
            // and is disposed in Dispose.
            databaseAccessHelper_ = new DatabaseAccessHelper((reportingConfiguration.SqlServerInstance, reportingConfiguration.Database, reportingConfiguration.WindowsAuthentication, reportingConfiguration.UserName, reportingConfiguration.Password));

            dbConnectionConfiguration.ConnectionString = databaseAccessHelper_.GetSqlConnectionString();
            dbConnectionConfiguration.ImpersonationContextRunner = databaseAccessHelper_.Impersonate;


            SitTraceLogger logger = new SitTraceLogger();
            // The session manager and its retrying database operator get the same connection
            // string, timeouts and deadlock retry settings, and both hold the shared cancellation
            // wrapper that later calls attach their tokens to.
            confSessionManager_ = new Ellavan.Common.SitLib.Upload.DataBase.ConfSessionManager(
                dbConnectionConfiguration.ConnectionString,
                moName,
                new Guid(moId),
                dbConnectionConfiguration.ImpersonationContextRunner,
                dbConnectionConfiguration.ConnectionTimeout,
                dbConnectionConfiguration.OperationTimeout,
                CollectorConfigStorePaths.CollectorProductCode,
                new SitTraceLogger(), 
                dbConnectionConfiguration.DeadlockRetryConfiguration,
                cancellationToken,
                new DatabaseOperatorWithRetryCreationPolicy(
                    SQLProvider.sProvider,
                    dbConnectionConfiguration.ConnectionString, 
                    dbConnectionConfiguration.ConnectionTimeout,
                    dbConnectionConfiguration.OperationTimeout,
                    new DeadlockRetryHelper(dbConnectionConfiguration.DeadlockRetryConfiguration, logger),
                    cancellationToken));
        }
        #endregion

        #region Properties

        public Dictionary<string, string> Items
        {
            get
            {              
                return items_;
            }
        }
        #endregion

        #region IDatabaseSessionHandler implementation

        public DateTime GetZeroSessionDateTime()
        {            
            return confSessionManager_.GetZeroSessionDateTime();
        }

        public IList<DatabaseSession> GetAvailableSessions()
        {
            // Each library session is copied into a DatabaseSession with the same id, date and
            // zero flag; ToList materializes the copies so the caller gets a standalone list.
            return confSessionManager_.GetAvailableSessionCollection().Select(s => new DatabaseSession()
            {
                SessionId = s.SessionId,
                SessionDate = s.SessionDate,
                ZeroSession = s.ZeroSession
            })
            .ToList();
        }

        public void DeleteSession(DatabaseSession session, CancellationToken? cancellationToken = null)
        {
            // The caller's token is attached before the try and cleared in finally, so it applies
            // only to this deletion and is not left on the shared wrapper for later calls, even if
            // DeleteSession throws.
            cancellationToken_.ForeignToken = cancellationToken;
            try
            {
                ConfRepSession repSession = new ConfRepSession() { SessionId = session.SessionId, SessionDate = session.SessionDate, ZeroSession = session.ZeroSession };
                confSessionManager_.DeleteSession(repSession);
            }
            finally
            {
                cancellationToken_.ForeignToken = null;
            }
        }

        public void UploadSession(IEnumerable<SnapshotInfo> snapshots, DateTime sessionDateTime, 
            bool isZeroSession, CancellationToken? cancellationToken = null)
        {
            SnapshotInfo item = default;
            string expectedScopeName = default;
            System.Collections.Hashtable records = default;
            SitSession sitSession = default;
            try
            {
                cancellationToken_.ForeignToken = cancellationToken;
                // The importer takes the wrapper's CancellationToken value, read after the foreign
                // token is attached above.
                SitImporter importer = new SitImporter(moId, moName, databaseAccessHelper_, cancellationToken_.CancellationToken);

                sitSession = new SitSession();
                sitSession.SessionDateTime = sessionDateTime;
                sitSession.IsZeroSession = isZeroSession;

                foreach (SnapshotInfo snapshot in snapshots)
                {
                    item = snapshot;
                    // Cancellation is checked once per snapshot before it is read, so a cancel
                    // stops the loop between snapshots and the import below never runs.
                    cancellationToken_.ThrowIfCancellationRequested();
                    (expectedScopeName, records) = sitObjectHandler_.Value.ReadSnapshot(item.Snapshot, cancellationToken_.CancellationToken);
                    // Only the SnapshotInfo name is lowercased, so the name read from the snapshot
                    // must already be lowercase: Finance in SnapshotInfo matches finance from the
                    // snapshot but not Finance.
                    if (item.ScopeSettings.Name.ToLower() != expectedScopeName)
                    {
                        System.Diagnostics.Trace.TraceError("Scope names are not the same in SnapshotInfo and snapshot - " + item.Snapshot + ",\n" + item.ScopeSettings.Name + ", " + expectedScopeName);
                        throw new Ellavan.Common.SitLib.Management.Utils.ScopeItemException(item.ScopeSettings.Name, item.ScopeSettings.Id.ToString(), "Scope names are not the same in SnapshotInfo and snapshot - " +
                                item.ScopeSettings.Name + ", " + expectedScopeName);
                    }

                    // A new analyzer per snapshot analyzes the records, propagates permissions and
                    // is stored under the scope name; it is given IncrementImportCount as its
                    // progress callback.
                    SitObjectsAnalyzer analyzer = new SitObjectsAnalyzer(sitObjectHandler_.Value, IncrementImportCount);
                    analyzer.Analyze(records);
                    analyzer.PropagatePermissions();
                    sitSession.Items.Add(item.ScopeSettings.Name, analyzer);
                }

                // Status updates are silenced during the import, and one increment is counted
                // after it succeeds; the finally block restores Normal mode even when reading,
                // checking or importing fails.
                statusUpdater_?.SetUpdateMode(UpdateStatusMode.Silent);
                importer.Import(sitSession);
                statusUpdater_?.IncrementUpdateCount();
            }
            finally
            {
                statusUpdater_?.SetUpdateMode(UpdateStatusMode.Normal);
                cancellationToken_.ForeignToken = null;
            }
        }

        public void DeleteZeroSession()
        {
            confSessionManager_.DeleteZeroSession();           
        }        
        #endregion



        /// <summary>
        /// Determines if there is a zero session.
        /// </summary>
        /// <returns><c>true</c> if there is zero session; <c>false</c> otherwise.</returns>
        public bool ZeroSessionExists()
        {
            // A DateTime.MinValue result from the session manager counts as no zero session.
            return GetZeroSessionDateTime() != DateTime.MinValue; ;
        }

        /// <summary>
        /// Determines if there is a zero session for the specified item.
        /// </summary>
        public bool ItemZeroSessionExists(string itemName)
        {
            return GetZeroSessionDateTime() != DateTime.MinValue; ;
        }

        public void InitializeDatabaseStoringSession()
        {
        }

        /// <summary>
        /// Only the access helper is released; SitImporter instances from UploadSession share it,
        /// so no upload may run after this.
        /// </summary>
        public void Dispose()
        {
            databaseAccessHelper_.Dispose();
        }

        private void IncrementImportCount()
        {
            statusUpdater_?.IncrementUpdateCount();
        }

        private ConfSessionManager confSessionManager_;
        private DatabaseAccessHelper databaseAccessHelper_;
        /// <summary>
        /// Created on the first UploadSession and reused for every later snapshot read and analyzer
        /// in this handler.
        /// </summary>
        private Lazy<SitObjectHandler> sitObjectHandler_ = new Lazy<SitObjectHandler>(() => new SitObjectHandler(null));       
        private CancellationTokenWrapper cancellationToken_;
        private readonly StatusUpdater statusUpdater_;
        private readonly Dictionary<string, string> items_ = new Dictionary<string, string>();
        private string moId;
        private string moName;
    }
}
