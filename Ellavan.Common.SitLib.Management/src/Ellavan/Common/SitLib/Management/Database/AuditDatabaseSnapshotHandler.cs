/*
 * Reads, deletes and uploads dated state-in-time sessions stored in a reporting database for one
 * container configuration. Each operation gets a fresh session handler from the injected factory
 * for that configuration and disposes it through a using block. Reading validates the database
 * version first, then caches the zero-session date and its existence flag in fields exposed by the
 * public properties, so those properties reflect the last read only. Uploading collects snapshot
 * files through archive readers scope by scope, sends them in one call and then disposes the
 * readers. A successful delete or upload raises an event carrying the container id and a newly
 * generated identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.SitLib.Management.Configuration;
using Ellavan.Common.SitLib.Management.Snapshot;
using Ellavan.Common.Services.Security;
using Ellavan.Common.SitLib.Management.Common.Snapshot;
using Ellavan.AuditCoreHelpers;
using Ellavan.Common.SitLib.Management.Utils;

namespace Ellavan.Common.SitLib.Management.Database
{
    public class AuditDatabaseSnapshotHandler
    {
        /// <summary>
        /// Factory that yields a session handler bound to one configuration; every public method
        /// calls it once per call and disposes the result.
        /// </summary>
        private readonly Func<CommonContainerConfiguration, IDatabaseSessionHandler> databaseSessionManager;

        public delegate AuditDatabaseSnapshotHandler Make(CommonContainerConfiguration configuration);

        /// <summary>
        /// Set only by ReadItemDatabaseSessions; until that runs it holds the default DateTime
        /// value.
        /// </summary>
        private DateTime zeroSessionDateTime;

        public DateTime ZeroSessionDateTime => zeroSessionDateTime;

        /// <summary>
        /// Set only by ReadItemDatabaseSessions; false until that runs.
        /// </summary>
        private bool zeroSessionExists;

        public bool ZeroSessionExists => zeroSessionExists;

        public AuditDatabaseSnapshotHandler(Func<CommonContainerConfiguration, IDatabaseSessionHandler> databaseSessionManager)
        {
            this.databaseSessionManager = databaseSessionManager;
        }

        public event EventHandler<DatabaseSessionEventArgs> DatabaseSessionUploaded;

        public event EventHandler<DatabaseSessionEventArgs> DatabaseSessionDeleted;

        /// <summary>
        /// Returns an empty sequence, without touching the database, when either reporting or
        /// state-in-time is disabled. Otherwise the zero-session date comes first if it exists,
        /// followed by every available session date. For example, an existing zero session plus two
        /// sessions yields three dates, with the zero session first.
        /// </summary>
        public IEnumerable<DateTime> ReadItemDatabaseSessions(CommonContainerConfiguration configuration)
        {
            if (!configuration.ReportingSettings.Enabled || !configuration.AuditSystemSettings.StateInTimeSettings.Enabled)
            {
                return Enumerable.Empty<DateTime>();
            }

            // Runs before a handler is created, so if validation throws, the cached zero-session
            // fields keep their earlier values.
            DatabaseValidator.ValidateDatabaseVersion(configuration);

            using (var dbSessionHandler = databaseSessionManager(configuration))
            {
                zeroSessionDateTime = dbSessionHandler.GetZeroSessionDateTime();
                zeroSessionExists = dbSessionHandler.ZeroSessionExists();
                var result = new List<DateTime>();
                if (ZeroSessionExists)
                {
                    result.Add(ZeroSessionDateTime);
                }
                // Only these dates pass through ToUniversalTime; the zero-session date is added as
                // the handler returns it.
                result.AddRange(dbSessionHandler.GetAvailableSessions().Select(x => x.SessionDate.ToUniversalTime()));
                return result;
            }
        }

        /// <summary>
        /// Builds a DatabaseSession carrying only the date and asks the handler to delete it.
        /// Cancellation returns without logging or an event. Any other exception is traced and
        /// reported to the health log with the date and message, and is not rethrown to the caller.
        /// </summary>
        public void DeleteContainerDatabaseSession(CommonContainerConfiguration configuration, DateTime sessionDateTime)
        {
            DatabaseSession databaseSession = default;
            using (var dbSessionHandler = databaseSessionManager(configuration))
            {
                try
                {
                    databaseSession = new DatabaseSession
                    {
                        SessionDate = sessionDateTime
                    };

                    var deletionMessage = $"Deleting session {sessionDateTime} in {configuration.Name} audited";
                    System.Diagnostics.Trace.TraceInformation(deletionMessage);
                    dbSessionHandler.DeleteSession(databaseSession);

                    // Raised only after DeleteSession returns. Identificator is a new Guid on
                    // every call, so it differs even for the same session date.
                    DatabaseSessionDeleted?.Invoke(this, new DatabaseSessionEventArgs(configuration.Id, new StateInTimeSessionInfo
                    {
                        SessionDateTime = sessionDateTime,
                        Identificator = Guid.NewGuid()
                    }));
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError($"DB session {sessionDateTime} deleting failed with error {e.Message}");
                    HealthLogTracer.RaiseEventLogged(configuration.Id, configuration.AuditSystemSettings.ContainerName, HealthLogTracer.ErrorCode.FAILED_TO_DELETE_DATABASE_SESSION, new []{sessionDateTime.ToString(), e.Message});
                }
            }
        }

        /// <summary>
        /// The storing session is initialized before any scope is read. The exceptions for an empty
        /// scope list or for no snapshots are not caught here, so they reach the caller after the
        /// readers and the handler have been disposed. The optional token is passed on only to
        /// UploadSession.
        /// </summary>
        public void UploadContainerDatabaseSession(CommonContainerConfiguration configuration, IStorageSnapshotHandler ltaSnapshotReader, DateTime sessionDateTime, CancellationToken? cancellationToken = null)
        {
            List<SnapshotInfo> snapshots = default;
            List<LtaFileReader> ltaReaders = default;

            using (var sessionHandler = databaseSessionManager(configuration))
            {
                sessionHandler.InitializeDatabaseStoringSession();

                // Created before the try block so the finally block always has lists to walk, even
                // when the first check throws.
                snapshots = new List<SnapshotInfo>();
                ltaReaders = new List<LtaFileReader>();

                try
                {
                    // An empty scope list fails before any archive reader is opened.
                    if (configuration.ScopeCommonSettings.Count() == 0)
                    { 
                        throw new Exception($"The Edition container {configuration.Name} has no scopes. Skipping session storing to database.");
                    }

                    foreach (var scopeSettings in configuration.ScopeCommonSettings)
                    {
                        foreach (var snapshot in ltaSnapshotReader.ReadLTASnapshots(configuration, scopeSettings, sessionDateTime))
                        {
                            // Each reader is kept in the list and stays open until the upload has
                            // finished.
                            var lta = new LtaFileReader(configuration.CommonSettings.AuditArchive, snapshot.PathName);
                            ltaReaders.Add(lta);
                            var snapshotFile = lta.GetSnapshotFile();
                            snapshots.Add(new SnapshotInfo(scopeSettings, snapshotFile));
                        }
                    }

                    // Scopes exist, but none of them produced a snapshot for this date.
                    if (!snapshots.Any())
                    {
                        throw new Exception($"Session {sessionDateTime} is empty (contains no scopes). Cannot upload to database.");
                    }

                    sessionHandler.UploadSession(snapshots, sessionDateTime, false, cancellationToken);

                    DatabaseSessionUploaded?.Invoke(this, new DatabaseSessionEventArgs(configuration.Id, new StateInTimeSessionInfo
                    {
                        SessionDateTime = sessionDateTime,
                        Identificator = Guid.NewGuid()
                    }));
                }
                finally
                {
                    // Runs whether the upload succeeds or throws, so readers opened before a
                    // failure are still disposed.
                    foreach (var ltaReader in ltaReaders)
                    {
                        ltaReader.Dispose();
                    }
                }
            }
        }
    }
}
