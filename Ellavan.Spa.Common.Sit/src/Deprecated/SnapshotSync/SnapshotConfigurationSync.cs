/*
 * Rebuilds the per-container session lists kept in a shared StateInTimeStateConfiguration from two
 * sources: snapshot times from a long-term archive reader, and item-database sessions from a
 * reader built per container by a factory. Synchronyze walks the containers, and
 * SynchronizeContainer replaces each container's stored archive and database entries with freshly
 * read ones. Session identifiers from the previous entries are copied onto matching new sessions,
 * so identifiers survive re-reads. Database sessions are then given the identifier of the archive
 * session at the same minute. Read failures are logged and produce empty entries instead of
 * stopping the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces;
using Ellavan.Spa.Common.Sit.Deprecated.Helpers;
using Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Configuration;
using Ellavan.Spa.Common.Sit.Database;

namespace Ellavan.Spa.Common.Sit.Deprecated.SnapshotSync
{
    public class SnapshotConfigurationSync
    {
        private readonly StateInTimeStateConfiguration _configuration;
        /// <summary>
        /// When true, the audit database is not queried, so database entries get no sessions and a
        /// zero-session status of None.
        /// </summary>
        private readonly bool _isForTeams;
        private readonly ILongTermArchiveSnapshotReader _ltaSnapshotReader;
        /// <summary>
        /// May return null for a container; SynchronizeContainer then keeps whatever database entry
        /// is already stored.
        /// </summary>
        private readonly Func<IContainerConfiguration, IAuditDatabaseSnapshotReader> _dbSnapshotReaderCreator;
        private readonly ITraceLogger _trace;

        public SnapshotConfigurationSync(StateInTimeStateConfiguration configuration, bool isForTeams,
            ILongTermArchiveSnapshotReader ltaSnapshotReader,
            Func<IContainerConfiguration, IAuditDatabaseSnapshotReader> dbSnapshotReaderCreator, ITraceLogger trace)
        {
            _configuration = configuration;
            _isForTeams = isForTeams;
            _dbSnapshotReaderCreator = dbSnapshotReaderCreator;
            _ltaSnapshotReader = ltaSnapshotReader;
            _trace = trace;
        }

        /// <summary>
        /// Each container is handled in its own try block, so an exception in one is logged and the
        /// loop goes on to the next.
        /// </summary>
        public void Synchronyze(IEnumerable<IContainerConfiguration> containers)
        {
            _trace.TraceVerbose("Synchronize configs started");
            IContainerConfiguration container = null;
            foreach (var c in containers)
            {
                container = c;
                try
                {
                    SynchronizeContainer(c);
                }
                catch (Exception x)
                {
                    _trace.TraceError(
                        $"Failed to synchronyze container {container.AuditSystem.ContainerName}. Exception: {x}");
                }
            }

            _trace.TraceVerbose("Synchronize configs finished");
        }

        /// <summary>
        /// Removes every stored entry whose GUID is absent from containers, so the argument is the
        /// set to keep; an empty sequence removes all entries because All is true on empty input.
        /// Errors are logged, not rethrown.
        /// </summary>
        public void ClearContainers(IEnumerable<Guid> containers)
        {
            Exception exc = null;
            try
            {
                _configuration.DatabaseContainers.RemoveAll(x => containers.All(y => y != x.ContainerGuid));
                _configuration.LongTermContainers.RemoveAll(x => containers.All(y => y != x.ContainerGuid));
            }
            catch (Exception x)
            {
                exc = x;
                _trace.TraceError($"Failed to clear containers. {exc}");
            }
        }

        private void SynchronizeContainer(IContainerConfiguration x)
        {
            _trace.TraceVerbose("[SynchronizeContainer]");
            StateInTimeContainerInfo ltaContainer = null;
            try
            {
                // On failure an empty entry with only the GUID is used, so the database step below
                // still runs and the old entry is still replaced.
                ltaContainer = CreateContainerFromLongTermArchive(_ltaSnapshotReader, x);
            }
            catch (Exception exc)
            {
                ltaContainer = new StateInTimeContainerInfo {ContainerGuid = x.Id};
                _trace.TraceError($"Failed to read sessions for container {x.Id}. Error: {exc}");
            }

            // The previous entry is captured before RemoveAll so its identifiers can be copied
            // onto the fresh sessions.
            var oldLtaContainer = _configuration.LongTermContainers.FirstOrDefault(y => y.ContainerGuid == x.Id);
            _configuration.LongTermContainers.RemoveAll(y => y.ContainerGuid == x.Id);
            if (oldLtaContainer != null)
            {
                // Each old session passes its identifier to the first new session that
                // CompareWithMinutePrecision matches; unmatched new sessions keep the fresh Guid
                // from SessionFactory.
                foreach (var oldSessionInfo in oldLtaContainer.Sessions)
                {
                    var sissionInfo =
                        ltaContainer.Sessions.FirstOrDefault(y =>
                            y.SessionDateTime.CompareWithMinutePrecision(oldSessionInfo.SessionDateTime));
                    if (sissionInfo != null)
                        sissionInfo.Identificator = oldSessionInfo.Identificator;
                }
            }

            _configuration.LongTermContainers.Add(ltaContainer);
            _trace.TraceVerbose($"LTA sessions: {ltaContainer}");

            var dbSnapshotReader = _dbSnapshotReaderCreator(x);

            StateInTimeContainerInfo dbContainer = null;
            if (dbSnapshotReader != null)
            {
                try
                {
                    dbContainer = CreateContainerFromAuditDatabase(dbSnapshotReader, x);
                }
                catch (Exception exc)
                {
                    dbContainer = new StateInTimeContainerInfo {ContainerGuid = x.Id};
                    _trace.TraceError($"Failed to read sessions for container {x.Id}. Error: {exc}");
                }

                // Looked up by x.Id before removal; the RemoveAll below uses
                // dbContainer.ContainerGuid, which is also x.Id.
                var oldDbContainer = _configuration.DatabaseContainers.FirstOrDefault(y =>
                    y.ContainerGuid == x.Id);
                _configuration.DatabaseContainers.RemoveAll(y => y.ContainerGuid == dbContainer.ContainerGuid);
                if (oldDbContainer != null)
                {
                    // Zero sessions on both sides are found by identifier; the new one is
                    // Guid.Empty unless CreateContainerFromAuditDatabase located it.
                    var oldSession = oldDbContainer.Sessions.FirstOrDefault(y =>
                        y.Identificator == oldDbContainer.ZeroSessionIdentificator);
                    var newSession = dbContainer.Sessions.FirstOrDefault(y =>
                        y.Identificator == dbContainer.ZeroSessionIdentificator);
                    if (oldSession != null && newSession != null)
                    {
                        // A session that has only now reached Completed is stamped with the
                        // current UTC time; otherwise a previously recorded completion time is
                        // carried forward.
                        if (newSession.UploadStatus == ZeroSessionUploadStatus.Completed &&
                            oldSession.UploadStatus != ZeroSessionUploadStatus.Completed)
                            newSession.LastCompletedTime = DateTime.UtcNow;
                        else if (oldSession.LastCompletedTime != DateTime.MinValue)
                            newSession.LastCompletedTime = oldSession.LastCompletedTime;

                        // Keeping the old identifier on both the session and the container makes
                        // the zero session's identifier stable across runs.
                        newSession.Identificator = oldSession.Identificator;
                        dbContainer.ZeroSessionIdentificator = oldSession.Identificator;
                    }
                    else if (newSession != null && newSession.UploadStatus == ZeroSessionUploadStatus.Completed)
                    {
                        newSession.LastCompletedTime = DateTime.UtcNow;
                    }
                }

                _configuration.DatabaseContainers.Add(dbContainer);
                _trace.TraceVerbose($"DB sessions: {dbContainer}");
            }
            else
            {
                // With no reader, the stored entry is reused, or an empty one is added so the loop
                // below has a container.
                dbContainer =
                    _configuration.DatabaseContainers.FirstOrDefault(y =>
                        y.ContainerGuid == x.Id);
                if (dbContainer == null)
                {
                    dbContainer = new StateInTimeContainerInfo {ContainerGuid = x.Id};
                    _configuration.DatabaseContainers.Add(dbContainer);
                }
            }

            // The zero session is excluded so the identifier just carried over is not overwritten
            // by an archive match.
            foreach (var session in dbContainer.Sessions.Where(y =>
                y.Identificator != dbContainer.ZeroSessionIdentificator))
            {
                var newSession = ltaContainer.Sessions.FirstOrDefault(
                    y => y.SessionDateTime.CompareWithMinutePrecision(session.SessionDateTime));
                if (newSession != null)
                    session.Identificator = newSession.Identificator;
            }
        }

        private StateInTimeContainerInfo CreateContainerFromLongTermArchive(ILongTermArchiveSnapshotReader x,
            IContainerConfiguration y)
        {
            // A failing ReadSnapshots yields an empty list here, so this container gets no archive
            // sessions rather than an exception.
            IEnumerable<DateTime> sessionsFromLta = null;
            try
            {
                sessionsFromLta = x.ReadSnapshots(y);
            }
            catch (Exception)
            {
                sessionsFromLta = new List<DateTime>();
            }

            var result = new StateInTimeContainerInfo {ContainerGuid = y.Id};
            
            // Distinct drops exact duplicate timestamps before each remaining time gets its own
            // new session.
            result.Sessions.AddRange(sessionsFromLta.Distinct().Select(SessionFactory));
            return result;
        }

        private StateInTimeContainerInfo CreateContainerFromAuditDatabase(IAuditDatabaseSnapshotReader x,
            IContainerConfiguration y)
        {
            // Starts empty so that for teams no database read happens and the result has no
            // sessions.
            IEnumerable<DateTime> sessionsFromDb = new List<DateTime>();
            if (!_isForTeams)
                sessionsFromDb = x.ReadItemDatabaseSessions(y);

            // Guid.Empty marks "no zero session" until one is matched below.
            var result = new StateInTimeContainerInfo {ContainerGuid = y.Id, ZeroSessionIdentificator = Guid.Empty};
            result.Sessions.AddRange(sessionsFromDb.Select(SessionFactory));

            var zeroSessionUploadStatus = _isForTeams ? ZeroSessionUploadStatus.None : x.ZeroSessionUploadStatus;

            // Only Completed and RunInProgress statuses tie a session to the zero session; for any
            // other status the identifier stays Guid.Empty.
            if (zeroSessionUploadStatus == ZeroSessionUploadStatus.Completed ||
                zeroSessionUploadStatus == ZeroSessionUploadStatus.RunInProgress)
            {
                var zeroSessionDateTime = x.ZeroSessionDateTime;
                // Matching here uses exact DateTime equality, not minute precision; with no match
                // the identifier stays Guid.Empty and no status is set.
                var zeroSession = result.Sessions.FirstOrDefault(s => s.SessionDateTime.Equals(zeroSessionDateTime));
                result.ZeroSessionIdentificator = zeroSession?.Identificator ?? Guid.Empty;
                if (zeroSession != null)
                    zeroSession.UploadStatus = zeroSessionUploadStatus;
            }

            return result;
        }

        /// <summary>
        /// Every call makes a new Guid, so identifiers last beyond one run only through the
        /// carry-over steps in SynchronizeContainer.
        /// </summary>
        private StateInTimeSessionInfo SessionFactory(DateTime x) =>
            new StateInTimeSessionInfo
            {
                Identificator = Guid.NewGuid(),
                SessionDateTime = x
            };
    }
}
