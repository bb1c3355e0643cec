/*
 * Reads, deletes and uploads state-in-time sessions in a container's reporting database, using a
 * SitDatabaseManager that the injected creator builds on each call. Reading also stores whether a
 * zero session exists and its date, which the two properties expose. Deleting and uploading raise
 * DatabaseSessionDeleted or DatabaseSessionUploaded once the database call returns. Uploading
 * first gathers the matching archived snapshot files for every scope and then makes one
 * UploadSession call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.StorageAuditConfiguration;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;
using SitDatabaseManager = Ellavan.ADA.Common.DBReporting.SitDatabaseManager;

namespace Ellavan.ADA.Common.Snapshot
{
    public class AuditDatabaseSnapshotService : IAuditDatabaseSnapshotReader
    {
        private readonly Func<CommonContainerConfiguration, SitDatabaseManager> _confRepGeneralCreator;
        /// <summary>
        /// Set only by ReadItemDatabaseSessions, and left as they were when reporting or
        /// state-in-time is disabled.
        /// </summary>
        private DateTime _zeroSessionDateTime;
        private bool _zeroSessionExists;

        public AuditDatabaseSnapshotService(Func<CommonContainerConfiguration, SitDatabaseManager> confRepGeneralCreator)
        {
            _confRepGeneralCreator = confRepGeneralCreator;
        }

        public DateTime ZeroSessionDateTime => _zeroSessionDateTime;

        private void ZeroSessionDateTime_set(DateTime value)
        {
            _zeroSessionDateTime = value;
        }

        public bool ZeroSessionExists => _zeroSessionExists;

        private void ZeroSessionExists_set(bool value)
        {
            _zeroSessionExists = value;
        }

        public event EventHandler<DatabaseSessionEventArgs> DatabaseSessionUploaded;
        public event EventHandler<DatabaseSessionEventArgs> DatabaseSessionDeleted;

        public IEnumerable<DateTime> ReadItemDatabaseSessions(CommonContainerConfiguration configuration)
        {
            // The manager is built before the settings check, so the creator runs even when an
            // empty list is returned.
            var dbManager = _confRepGeneralCreator(configuration);

            if (!configuration.ReportingSettings.Enabled || !configuration.AuditSystemSettings.StateInTimeSettings.Enabled)
            {
                return new DateTime[0];
            }

            DBReporting.DatabaseValidator.ValidateDatabaseVersion(configuration);
            ZeroSessionDateTime_set(dbManager.GetZeroSessionDateTime());
            ZeroSessionExists_set(dbManager.ZeroSessionExists());

            var result = new List<DateTime>();
            // The zero session, if any, comes first and keeps its date as returned; the other
            // session dates are converted to UTC.
            if (ZeroSessionExists)
                result.Add(ZeroSessionDateTime);

            result.AddRange(dbManager.GetAvailableSessionsDateTime().Select(a => a.SessionDate.ToUniversalTime()));

            return result;
        }

        public void DeleteContainerDatabaseSession(CommonContainerConfiguration configuration, DateTime sessionDateTime)
        {
            try
            {
                var dbManager = _confRepGeneralCreator(configuration);

                // The session to delete is identified by its date alone.
                var session = new ConfRepSession()
                {
                    SessionDate = sessionDateTime
                };

                dbManager.DeleteSession(session, null);
                // Each event carries a new random Identificator, not one read from the database.
                DatabaseSessionDeleted?.Invoke(this, new DatabaseSessionEventArgs(configuration.Id, new StateInTimeSessionInfo
                {
                    SessionDateTime = sessionDateTime,
                    Identificator = Guid.NewGuid(),
                }));
            }
            catch (Exception exception)
            {
                // Any failure is traced and rethrown wrapped, with the original kept as the inner
                // exception; the event is raised only after a delete that did not throw.
                Trace.TraceError(exception.Message);
                throw new Exception(string.Format(EllavanLoggingRecords.ErrorADDatabaseSnapshotDelete, exception.Message), exception);
            }
        }

        public void UploadContainerDatabaseSession(CommonContainerConfiguration configuration, ILongTermArchiveSnapshotReader ltaSnapshotReader, DateTime sessionDateTime, ICancellationToken cancellationToken = null)
        {
            var dbManager = _confRepGeneralCreator(configuration);

            // Called before any snapshot is read.
            dbManager.InitializeDatabaseStoringSession();

            var sessions = new List<DBReporting.SessionInfo>();
            var ltaStreams = new List<LtaFileReader>();

            try
            {
                foreach (var scenario in configuration.ScopeCommonSettings)
                {
                    // Only snapshots whose time exactly equals sessionDateTime are taken; if no
                    // scope has one, an empty list is still uploaded.
                    foreach (var snapshotInformation in ltaSnapshotReader.ReadSnapshots(configuration, scenario).Where(a => a.TimeOfSnapshot == sessionDateTime))
                    {
                        var reader = new LtaFileReader(configuration.CommonSettings.AuditArchive, snapshotInformation.Name);
                        // Readers stay open until UploadSession, which gets the file paths they
                        // return, has finished, and the finally block disposes them even when the
                        // upload throws.
                        ltaStreams.Add(reader);

                        var fileName = reader.GetSnapshotFilePath();
                        sessions.Add(new DBReporting.SessionInfo(scenario, fileName));
                    }
                }

                dbManager.UploadSession(sessions, sessionDateTime, false, cancellationToken);

                DatabaseSessionUploaded?.Invoke(this, new DatabaseSessionEventArgs(configuration.Id, new StateInTimeSessionInfo
                {
                    SessionDateTime = sessionDateTime,
                    Identificator = Guid.NewGuid(),
                }));
            }
            finally
            {
                foreach (var ltaFileReader in ltaStreams)
                {
                    ltaFileReader.Dispose();
                }
            }
        }
    }
}
