/*
 * Decides which audited scopes need a state-in-time session and uploads them through an
 * AzureDatabaseManager. For each configured scope it validates the tenant, reads the newest
 * snapshot from the scope's short-term archive, and compares its time with the database's
 * zero-session date through SitUploadHelper and the configured import days.
 * IsSessionUpdateRequired runs the same checks and stops at the first scope that needs work, so
 * callers can skip locking. Upload builds the full session list, deletes the old zero session when
 * a snapshot changed, uploads, then synchronises the audit core. DateTime.MinValue from the
 * manager means there is no zero session yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Common;
using Ellavan.Common.DatabaseServices.StateInTime;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.StateInTime
{
    /// <summary>
    /// Holds only its settings; each call works everything out again from configuration, archive
    /// and database.
    /// </summary>
    internal class StateInTimeUploader
    {
        private readonly CommonContainerConfiguration m_commonContainerConfiguration;

        private readonly AzureDatabaseManager m_azureDatabaseManager;

        /// <summary>
        /// Applied to whatever thread calls Upload, and not restored afterwards.
        /// </summary>
        private readonly ThreadPriority m_threadPriority;

        /// <summary>
        /// Context for cancellation
        /// </summary>
        private readonly ICancellationToken m_cancellationToken;

        /// <param name="cancellationToken">Context for cancellation</param>
        public StateInTimeUploader(CommonContainerConfiguration commonContainerConfiguration,
            AzureDatabaseManager azureDatabaseManager, ThreadPriority threadPriority,
            ICancellationToken cancellationToken = null)
        {
            m_commonContainerConfiguration = commonContainerConfiguration;
            m_azureDatabaseManager = azureDatabaseManager;
            m_threadPriority = threadPriority;
            // May be null, which is the constructor's default; it is passed unchanged to
            // UploadSession.
            m_cancellationToken = cancellationToken;
        }

        public bool Upload()
        {
            System.Diagnostics.Trace.TraceInformation("StateInTime: Started a New Session upload.");
            System.Diagnostics.Trace.TraceInformation("StateInTime: Current thread priority = " +
                                                      Thread.CurrentThread.Priority);
            Thread.CurrentThread.Priority = m_threadPriority;
            System.Diagnostics.Trace.TraceInformation("StateInTime: Try to set snapshot thread priority to: " +
                                                      Thread.CurrentThread.Priority);

            // Ends as the date of the last session added, either a snapshot time or the
            // zero-session date, and is passed to UploadSession as the batch date.
            var snapshotCreateDateTime = DateTime.MinValue;
            var sessions =
                new List<SessionInfo<Snapshot.SnapshotInformation>>()
                    ;
            // Holds scopes whose snapshot is not new enough; they move into sessions if a later
            // scope turns out to be changed.
            var upToDateSessions = new List<SessionInfo<Snapshot.SnapshotInformation>>();
            // Read once per Upload. MinValue means the database has no zero session, and then
            // every valid scope with a snapshot is uploaded.
            var zeroSnapshotDateTime = m_azureDatabaseManager.GetZeroSessionDateTime();
            var isChanged = false;
            foreach (var scope in m_commonContainerConfiguration.ScopeCommonSettings)
            {
                if (!ScopeIsValid(scope, m_commonContainerConfiguration.AuditSystemSettings.Id))
                {
                    //skip invalid scope
                    continue;
                }

                var snapshotRepositoryPathManager =
                    new SnapshotRepositoryPathManager(scope.Id,
                        m_commonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);
                var snapshotInformationManager =
                    new SnapshotInformationManagerFactoryNew().GetManager(
                        snapshotRepositoryPathManager.GetManagedObjectPath());

                // The last entry is taken as the newest snapshot; a scope with none is skipped
                // entirely.
                var snapshotInfo = snapshotInformationManager.Snapshots.LastOrDefault();
                if (snapshotInfo == null)
                    continue;

                // Sticky across scopes: once one scope's snapshot is new enough, every later scope
                // is uploaded too, and earlier up-to-date scopes are added back.
                isChanged |= IsChanged(snapshotInfo.TimeOfSnapshot, zeroSnapshotDateTime);

                // Example with a zero session present: scope A is unchanged and waits in
                // upToDateSessions. Scope B is changed, so A moves into sessions and B is added.
                // Scope C is added even if unchanged, because isChanged stays true, giving A, B
                // and C.
                if ((zeroSnapshotDateTime == DateTime.MinValue) || isChanged)
                {
                    System.Diagnostics.Trace.TraceInformation(
                        "StateInTime: Actual snapshot for scope({0}) is {1}.", scope.Name,
                        snapshotInfo.TimeOfSnapshot);
                    sessions.AddRange(upToDateSessions);
                    upToDateSessions.Clear();
                    sessions.Add(new SessionInfo<Snapshot.SnapshotInformation>(scope, snapshotInfo.TimeOfSnapshot,
                        snapshotInfo));
                    snapshotCreateDateTime = snapshotInfo.TimeOfSnapshot;
                }
                else
                {
                    // The database has a zero session but this scope's item has none. The scope is
                    // then dated at the zero-session date rather than its snapshot time, and
                    // waiting up-to-date scopes stay held back.
                    if (!m_azureDatabaseManager.ItemZeroSessionExists(SitDatabaseHelper.GetFullItemName(scope.Name)) &&
                        zeroSnapshotDateTime != DateTime.MinValue)
                    {
                        System.Diagnostics.Trace.TraceInformation(
                            "StateInTime: There is no zero session for the '{0}' scope in the SiT database, add (update) it using zero session date '{1}'.",
                            scope.Name, zeroSnapshotDateTime);
                        snapshotCreateDateTime = zeroSnapshotDateTime;
                        sessions.Add(new SessionInfo<Snapshot.SnapshotInformation>(scope, snapshotCreateDateTime,
                            snapshotInfo));
                    }
                    else
                    {
                        // Uploaded only if a later scope is changed; otherwise it is left out.
                        upToDateSessions.Add(new SessionInfo<Snapshot.SnapshotInformation>(scope, snapshotInfo.TimeOfSnapshot,
                            snapshotInfo));
                    }
                }
            }

            //remove zero session, because we will add zero at the end, with new date
            if (zeroSnapshotDateTime != DateTime.MinValue && isChanged)
            {
                System.Diagnostics.Trace.TraceInformation("StateInTime: Zero session is deleted");
                m_azureDatabaseManager.DeleteZeroSession();
            }

            // Short-circuits: with no sessions nothing is uploaded and the result is false.
            var result = sessions.Any() &&
                UploadSessions(m_azureDatabaseManager, sessions, snapshotCreateDateTime, m_cancellationToken);

            System.Diagnostics.Trace.TraceInformation($"StateInTime: Azure Session upload {result}.");
            
            return result;
        }

        /// <summary>
        /// Returns true at the first valid scope with a snapshot that has no zero session, a
        /// changed snapshot, or no zero-session item; returns false when no scope needs anything.
        /// </summary>
        public bool IsSessionUpdateRequired()
        {
            System.Diagnostics.Trace.TraceInformation("StateInTime: verifying azured data");
            foreach (var scope in m_commonContainerConfiguration.ScopeCommonSettings)
            {
                if (!ScopeIsValid(scope, m_commonContainerConfiguration.AuditSystemSettings.Id))
                {
                    continue;
                }

                var snapshotRepositoryPathManager =
                    new SnapshotRepositoryPathManager(scope.Id,
                        m_commonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);
                var snapshotInformationManager =
                    new SnapshotInformationManagerFactoryNew().GetManager(
                        snapshotRepositoryPathManager.GetManagedObjectPath());

                var snapshotInfo = snapshotInformationManager.Snapshots.LastOrDefault();
                if (snapshotInfo == null)
                    continue;

                // Read again on every pass. default(DateTime) equals DateTime.MinValue, the same
                // no-zero-session value that Upload tests.
                var zeroSnapshotDateTime = m_azureDatabaseManager.GetZeroSessionDateTime();
                if (zeroSnapshotDateTime == default(DateTime))
                {
                    System.Diagnostics.Trace.TraceInformation(
                        "StateInTime: First import for scope {0} has to use existing snapshot. Actual snapshot is {1}.",
                        scope.Name, snapshotInfo.TimeOfSnapshot);
                    return true;
                }

                if (IsChanged(snapshotInfo.TimeOfSnapshot, zeroSnapshotDateTime))
                {
                    System.Diagnostics.Trace.TraceInformation(
                        "StateInTime: Actual snapshot for scope({0}) is {1}.", scope.Name,
                        snapshotInfo.TimeOfSnapshot);
                    return true;
                }

                if (!m_azureDatabaseManager.ItemZeroSessionExists(SitDatabaseHelper.GetFullItemName(scope.Name)))
                {
                    System.Diagnostics.Trace.TraceInformation(
                        "StateInTime: There is no zero session for the '{0}' scope in the SiT database, add (update) it using zero session date '{1}'.",
                        scope.Name, zeroSnapshotDateTime);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The decision rests wholly on SitUploadHelper, which receives both times and the
        /// configured ImportDays.
        /// </summary>
        private bool IsChanged(DateTime actualDateTime, DateTime lastDateTime)
        {
            return Ellavan.Common.StateInTimeUpload.SitUploadHelper.NeedToUploadSession(actualDateTime, lastDateTime,
                m_commonContainerConfiguration.AuditSystemSettings.StateInTimeSettings.ImportDays);
        }

        /// <summary>
        /// Get Tenant name by scope.
        /// </summary>
        private string GetNameByScope(ScopeCommonSettings scopeCommonSettings, Guid auditSystemId)
        {
            // Falls back to the scope name when the resolver returns null or empty, or when any
            // step of the lookup throws.
            string name = null;
            try
            {
                var repositoryPathManager = new RepositoryPathManager(scopeCommonSettings.Id,
                    m_commonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);

                // Called for the scope's audit-system path before the resolver is built on that
                // same path; its return value is not kept.
                ApiEndpointConfigFactory.Create(repositoryPathManager.GetAuditSystemPath(), scopeCommonSettings.Id);
                var resolver =
                    new AccountTenantResolver(scopeCommonSettings, repositoryPathManager.GetAuditSystemPath());
                var azureScopeTenantName = resolver.GetTenantName();
                name = !String.IsNullOrEmpty(azureScopeTenantName)
                    ? azureScopeTenantName
                    : scopeCommonSettings.Name;
            }
            catch (Exception ex)
            {
                // The log names the account user name, not the scope.
                System.Diagnostics.Trace.TraceError(
                    "StateInTime: Failed to get the tenant name for scope '{0}': {1}",
                    scopeCommonSettings.AccountInfo.UserName, ex);
                name = scopeCommonSettings.Name;
            }

            return name;
        }

        /// <summary>
        /// A scope is valid only if Validate returns without throwing; any exception marks it
        /// invalid and the caller skips it. The tenant-name lookup runs before validation, once per
        /// call.
        /// </summary>
        private bool ScopeIsValid(ScopeCommonSettings scopeCommonSettings, Guid auditSystemId)
        {
            var repositoryPathManager = new RepositoryPathManager(scopeCommonSettings.Id,
                m_commonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);
            var auditSystemPath = repositoryPathManager.GetAuditSystemPath();

            var validator = new TenantScopeValidator(auditSystemPath,
                scopeCommonSettings.Id.ToString(CommonConstants.GuidEncodingFormat),
                GetNameByScope(scopeCommonSettings, auditSystemId));
            try
            {
                validator.Validate();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the session upload and the audit-core synchronisation both
        /// finish. Synchronisation runs only after a successful upload, and any exception from
        /// either is logged and turned into false.
        /// </summary>
        private bool UploadSessions(AzureDatabaseManager azureDatabaseManager,
            List<SessionInfo<Snapshot.SnapshotInformation>> sessions, DateTime snapshotCreateDateTime,
            ICancellationToken cancellationToken)
        {
            try
            {
                azureDatabaseManager.UploadSession(sessions, snapshotCreateDateTime, true, cancellationToken);
                AuditCoreSnapshotSync.Synchronize(m_commonContainerConfiguration);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("StateInTime: Failed to upload the Azure sessions: {0}", ex);
                return false;
            }

            return true;
        }
    }
}
