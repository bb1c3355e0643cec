/*
 * Decides which scopes' latest complete permission snapshots must go into the reporting database
 * and uploads them as one session. IsSessionUpdateRequired and Upload walk the configured scopes
 * in the same way. They skip scopes that fail tenant scope validation or have no complete
 * snapshot, then compare the snapshot session with the database's zero session date using the
 * configured ImportDays. IsSessionUpdateRequired stops at the first scope needing work. Upload
 * collects sessions, may delete the existing zero session, passes the collection to the database
 * manager, and synchronizes the repository. The upload helper calls the check before Upload.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.DatabaseServices.StateInTime;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.ExchangeAuditServices.Validation;
using Ellavan.O365.ExchangeOnline.StateInTime.Synchronization;
using Ellavan.O365.MailboxPermissions.Snapshot;

namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    internal class StateInTimeUploader
    {
        private readonly CommonContainerConfiguration _configuration;
        private readonly ExchangeOnlineDatabaseManager _dbManager;
        private readonly ThreadPriority _priority;
        /// <summary>
        /// Optional and possibly null; it is passed unchanged to UploadSession.
        /// </summary>
        private readonly ICancellationToken _cancellationToken;

        public StateInTimeUploader(CommonContainerConfiguration configuration,
            ExchangeOnlineDatabaseManager dbManager, ThreadPriority threadPriority, ICancellationToken cancellationToken = null)
        {
            _configuration = configuration;
            _dbManager = dbManager;
            _priority = threadPriority;
            _cancellationToken = cancellationToken;
        }

        public bool Upload()
        {
            Trace.TraceInformation("Upload Snapshots DB");
            string tracePrefix = @"State-In-Time data collection";
            // The previous priority is only traced; the thread is switched to _priority and is not
            // switched back here.
            ThreadPriority priorityToRestore = Thread.CurrentThread.Priority;
            Trace.TraceInformation(tracePrefix + " - Setting thread priority to the previous from " + priorityToRestore.ToString());
            Thread.CurrentThread.Priority = _priority;
            string tracePrefix2 = @"State-In-Time data collection";
            ThreadPriority newPriority = Thread.CurrentThread.Priority;
            Trace.TraceInformation(tracePrefix2 + " - Activity is starting, thread priority:" + newPriority.ToString());


            // Stays DateTime.MinValue when no scope is collected; in that case SaveData is not
            // called.
            DateTime timestamp = DateTime.MinValue;

            var newSessions = new List<SessionInfo<Snapshot>>();
            var upToDateSessions = new List<SessionInfo<Snapshot>>();

            // Read once before the loop, so every scope is compared against the same zero session
            // date; DateTime.MinValue is treated as no zero session.
            var newSessionDateTime = _dbManager.GetZeroSessionDateTime();
            // Combined with |=, so once any scope's snapshot needs saving, the flag stays true for
            // every later scope in the loop.
            bool isZeroSessionRemoving = false;
            foreach (ScopeCommonSettings scopeSetting in _configuration.ScopeCommonSettings)
            {
                if (!CanSaveData(scopeSetting))
                {
                    continue;
                }

                var repositoryPathManager = new RepositoryPathManager(scopeSetting.Id, _configuration.CommonSettings.AuditArchive.ShortTermArchivePath);
                var snapshotManager = new PermissionsSnapshotManager(repositoryPathManager.GetMailboxPermissionsItemPath());
                var lastSnapshot = snapshotManager.Snapshots.LastOrDefault(s => s.GetState() == SnapshotState.Complete);

                if (lastSnapshot == null)
                {
                    continue;
                }

                isZeroSessionRemoving |= NeedToSaveData(lastSnapshot.Session, newSessionDateTime);

                // Rebuild branch. The up-to-date scopes gathered so far move into newSessions, and
                // timestamp becomes this snapshot's session. Example: with a zero session present,
                // scope A is up to date and waits in upToDateSessions. Scope B's snapshot then
                // passes NeedToSaveData, so A is moved, B is appended and timestamp is B's
                // session. Later scopes also take this branch, so timestamp ends as the last such
                // scope's session.
                if (newSessionDateTime == DateTime.MinValue || isZeroSessionRemoving)
                {
                    Trace.TraceInformation("[Item: '{0}'] Snapshots Database collection timestamp has been adjusted to '{1}'", scopeSetting.Name, lastSnapshot.Session);
                    newSessions.AddRange(upToDateSessions);
                    upToDateSessions.Clear();
                    newSessions.Add(new SessionInfo<Snapshot>(scopeSetting, lastSnapshot.Session, lastSnapshot));
                    timestamp = lastSnapshot.Session;
                }
                else if (!_dbManager.ItemZeroSessionExists(SitDatabaseHelper.GetFullItemName(scopeSetting.Name)) && newSessionDateTime != DateTime.MinValue)
                {
                    Trace.TraceInformation("[Item: '{0}'] New item has been discovered for database {1}", scopeSetting.Name, newSessionDateTime);
                    timestamp = newSessionDateTime;
                    newSessions.Add(new SessionInfo<Snapshot>(scopeSetting, lastSnapshot.Session, lastSnapshot));
                }
                else
                {
                    // Up-to-date scopes are held back and uploaded only if a later scope starts a
                    // rebuild.
                    upToDateSessions.Add(new SessionInfo<Snapshot>(scopeSetting, lastSnapshot.Session, lastSnapshot));
                }
            }

            // The old zero session is deleted before SaveData runs, so a failed save leaves the
            // database without it.
            if (newSessionDateTime != DateTime.MinValue && isZeroSessionRemoving)
            {
                Trace.TraceInformation("Removing old zero session database");
                _dbManager.DeleteZeroSession();
            }

            // Short-circuits: with no collected sessions, SaveData is not called and the result is
            // false.
            bool res = newSessions.Any() && SaveData(_dbManager, newSessions, timestamp, _cancellationToken);
            Trace.TraceInformation("Snapshots DB upload result:'{0}'", res);
            return res;
        }

        /// <returns>
        /// True in case of at least one collection has been updated
        /// </returns>
        public bool IsSessionUpdateRequired()
        {
            // Each scope's check reads the zero session date again, and the first scope that
            // qualifies ends the search with true.
            Trace.TraceInformation("Checking if snapshots upload required");

            foreach (ScopeCommonSettings scopeSetting in _configuration.ScopeCommonSettings)
            {
                if (!CanSaveData(scopeSetting))
                {
                    continue;
                }

                var repositoryPathManager = new RepositoryPathManager(scopeSetting.Id, _configuration.CommonSettings.AuditArchive.ShortTermArchivePath);
                var snapshotManager = new PermissionsSnapshotManager(repositoryPathManager.GetMailboxPermissionsItemPath());
                var lastSnapshot = snapshotManager.Snapshots.LastOrDefault(s => s.GetState() == SnapshotState.Complete);

                if (lastSnapshot == null)
                {
                    continue;
                }

                var newSessionDateTime = _dbManager.GetZeroSessionDateTime();

                // default(DateTime) equals DateTime.MinValue, so with no zero session the first
                // valid scope that has a complete snapshot returns true.
                if (newSessionDateTime == default(DateTime))
                {
                    Trace.TraceInformation("[Item: '{0}'] Snapshots new session discovered. Timestamp: '{1}'",
                        scopeSetting.Name, lastSnapshot.Session);
                    return true;
                }

                if (NeedToSaveData(lastSnapshot.Session, newSessionDateTime))
                {
                    Trace.TraceInformation("[Item: '{0}'] Snapshots Database collection timestamp has been adjusted to '{1}'", scopeSetting.Name, lastSnapshot.Session);
                    return true;
                }

                if (!_dbManager.ItemZeroSessionExists(SitDatabaseHelper.GetFullItemName(scopeSetting.Name)))
                {
                    Trace.TraceInformation("[Item: '{0}'] New item has been discovered for database {1}", scopeSetting.Name, newSessionDateTime);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The upload rule is entirely in SitUploadHelper.NeedToUploadSession; this method only
        /// supplies the configured ImportDays.
        /// </summary>
        bool NeedToSaveData(DateTime sessionDateTime, DateTime dbSessionDate)
        {
            return SitUploadHelper.NeedToUploadSession(sessionDateTime, dbSessionDate, _configuration.AuditSystemSettings.StateInTimeSettings.ImportDays);
        }

        /// <summary>
        /// The tenant resolver and GetTenantName run outside the try block, so their exceptions
        /// propagate. Any exception from Validate turns into false, and the scope is skipped with
        /// no trace.
        /// </summary>
        bool CanSaveData(ScopeCommonSettings scopeSettings)
        {
            var repositoryPathManager = new RepositoryPathManager(scopeSettings.Id, _configuration.CommonSettings.AuditArchive.ShortTermArchivePath);
            var tenantResolver = new AccountTenantResolver(repositoryPathManager.GetCollectorPath());
            var tenantScopeValidator = new TenantScopeValidator(repositoryPathManager.GetCollectorPath(), scopeSettings.Id.ToString(), tenantResolver.GetTenantName(scopeSettings.AccountInfo));
            try
            {
                tenantScopeValidator.Validate();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The repository is synchronized only after UploadSession completes. An exception from
        /// either step is traced and reported as false.
        /// </summary>
        private bool SaveData(ExchangeOnlineDatabaseManager dbManager,
            IEnumerable<SessionInfo<Snapshot>> sessions, DateTime timestamp, ICancellationToken cancellationToken)
        {
            try
            {
                dbManager.UploadSession(sessions, timestamp, true, cancellationToken);
                ExchangeOnlineSnapshotRepositoryHelper.Synchronize(_configuration);
                return true;
            }
            catch (Exception e)
            {
                Trace.TraceError("Failed to save Snapshots Database Database {0}", e);
                return false;
            }
        }
    }
}
