/*
 * Uploads the latest collected snapshot session for the monitored scope items into a database
 * session, then records the upload. Run reads the latest SitSession and returns early when it is
 * Empty. For an Old session it compares the session with the database's zero session time, which
 * may set fragments back to New. It then opens an uploader, adds every AAD and SPO snapshot whose
 * fragment is New, and uploads them together. The ResetState overloads change fragment states on
 * the shared session object, and SaveZeroSession stores those changes once the upload finishes.
 */
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Common.Utils;
using Ellavan.O365.Teams.Common.Utils.Extensions;
using Ellavan.O365.Teams.SIT.Database;
using Ellavan.O365.Teams.SIT.Management;
using Ellavan.O365.Teams.SIT.Status;
using Ellavan.O365.Teams.Snapshots;
using Ellavan.O365.Teams.Snapshots.AzureAD.Model;
using Ellavan.O365.Teams.Snapshots.Sessions;
using Ellavan.O365.Teams.Snapshots.SharePointOnline.Model;
using System;
using System.IO;
using System.Linq;

namespace Ellavan.O365.Teams.AuditRunner.Workflows
{
    /// <summary>
    /// SitUploader workflow facilitates uploading the collected post-zero snapshots into database
    /// </summary>
    public class SitUploaderWorkflow : IAllItemsWorkflow
    {
        /// <summary>
        /// Factories rather than instances: each Run builds its own database manager and session
        /// storage from the context, and its own snapshot storage for each resolved session folder.
        /// </summary>
        private readonly Func<AllItemsCollectorContext, IDatabaseSessionManager> _createDatabaseSessionManager;
        private readonly Func<Common.Session, IHealthLog, ISnapshotStorage<AzureAdSnapshot>> _createAzureAdSnapshotStorage;
        private readonly Func<Common.Session, ISnapshotStorage<SPOSnapshot>> _createSPOSnapshotStorage;
        private readonly Func<AllItemsCollectorContext, ISitSessionsStorage> _createSessionsStorage;
        private readonly SitStatusManager _sitStateManager;

        public SitUploaderWorkflow(
            Func<AllItemsCollectorContext, IDatabaseSessionManager> createDatabaseSessionManager,
            Func<Common.Session, IHealthLog, ISnapshotStorage<AzureAdSnapshot>> createAzureAdSnapshotStorage,
            Func<Common.Session, ISnapshotStorage<SPOSnapshot>> createSPOSnapshotStorage,
            Func<AllItemsCollectorContext, ISitSessionsStorage> createSessionsStorage,
            SitStatusManager sitStateManager)
        {
            _createDatabaseSessionManager = createDatabaseSessionManager;
            _createAzureAdSnapshotStorage = createAzureAdSnapshotStorage;
            _createSPOSnapshotStorage = createSPOSnapshotStorage;
            _createSessionsStorage = createSessionsStorage;
            _sitStateManager = sitStateManager;
        }

        public bool StoreCompletionResult => false;

        public AuditTaskType AuditTaskType => AuditTaskType.SitUpload;

        /// <summary>
        /// Returns Success on every path that does not throw; database errors are logged, written
        /// to the health log and rethrown as HandledTeamsCollectorException.
        /// </summary>
        public CompletionCode Run(AllItemsCollectorContext context)
        {
            ISitSessionsStorage sessionsStorage = _createSessionsStorage(context);
            // The session is looked up by the same item ids the loop below walks, so each scope
            // item should have an entry in SessionsPerItem.
            SitSession session = sessionsStorage.GetLatestSession(context.ScopeItems.Select(i => i.ItemId));
            DateTime? zeroSessionTime;
            using (IDatabaseSessionManager databaseSessionManager = _createDatabaseSessionManager(context))
            {
                try
                {
                    if (session.State == SessionState.Empty)
                    {
                        Logger.Info("Zero session is not started yet, postpone uploading.");
                        // Returning here still runs the finally block, so unused database items
                        // are deleted even when nothing is uploaded.
                        return CompletionCode.Success;
                    }

                    // A null value means the database has no zero session yet, which
                    // NeedsToBeUpdated treats as a full rebuild.
                    zeroSessionTime = databaseSessionManager.GetZeroSessionDateTime();
                    // Only Old sessions are checked against the database; any other non-empty
                    // state goes straight to upload. NeedsToBeUpdated can also set fragments back
                    // to New as a side effect.
                    if (session.State == SessionState.Old && !NeedsToBeUpdated(zeroSessionTime, session))
                    {
                        return CompletionCode.Success;
                    }

                    Logger.Info($"Zero session datetime is {zeroSessionTime}, next session time is {session.SnapshotTime}. Session:\r\n" + string.Join("\r\n", session.SessionsPerItem.Select(s
                        => $"Item {s.ItemId}: AAD: {s.AzureAdSession.State}, time {s.AzureAdSession.SnapshotTime}; SPO: {s.SPOSession.State}, time {s.SnapshotTime}")));

                    IDatabaseSessionUploader databaseSessionUploader;
                    try
                    {
                        databaseSessionUploader = databaseSessionManager.InitZeroSession(session.SnapshotTime);
                    }
                    catch (DbIdOutOfLimitException ex)
                    {
                        // When an id range runs out, the database session is dropped and created
                        // again for the same snapshot time. Every non-empty fragment is then
                        // marked New, so the whole data set is loaded into the fresh session
                        // instead of only the changed fragments.
                        Logger.Info($"Limit of value for {ex.EntitiesName} has been been reached in current session. Creating a new session. All snapshots will be marked as not uploaded.");
                        databaseSessionManager.DeleteZeroSession();
                        databaseSessionUploader = databaseSessionManager.InitZeroSession(session.SnapshotTime);
                        ResetState(session);
                    }

                    foreach (ScopeItem scopeItem in context.ScopeItems)
                    {
                        // First throws if the session has no entry for this item.
                        SitItemSession itemSession = session.SessionsPerItem.First(i => i.ItemId == scopeItem.ItemId);

                        // Only fragments in the New state are loaded; all other states are
                        // skipped for this run.
                        if (itemSession.AzureAdSession.State == SessionState.New)
                        {
                            string azureSnapshotFolder = Path.Combine(
                                context.MonitoringPlanWorkingFolder,
                                CommonConfig.BaseSnapshotsDirName,
                                scopeItem.ItemId,
                                CommonConfig.AzureADDataDirName);
                            // When no session folder matches the fragment's snapshot time, nothing
                            // is added for this fragment and its state is left as it is.
                            if (Common.Utils.SessionHelper.TryGetSession(
                                itemSession.AzureAdSession.SnapshotTime,
                                azureSnapshotFolder,
                                new DateTimeUtil.DateTimeConverter(Collector.SettingsKeys.SnapshotStateInTimeDataFormat),
                                out Common.Session aadSession))
                            {
                                ISnapshotStorage<AzureAdSnapshot> storage = _createAzureAdSnapshotStorage(aadSession, context.HealthLog);
                                databaseSessionUploader.AddSnapshot(storage.Load(), scopeItem.FullName);
                                // Cancellation is checked after each snapshot is added, so a
                                // cancelled run stops before UploadSession is called.
                                context.CancellationToken.ThrowIfCancellationRequested();
                            }
                        }

                        // The SPO fragment is handled the same way as the AAD one, but its storage
                        // factory does not take the health log.
                        if (itemSession.SPOSession.State == SessionState.New)
                        {
                            string spoFolder = Path.Combine(
                                context.MonitoringPlanWorkingFolder,
                                CommonConfig.BaseSnapshotsDirName,
                                scopeItem.ItemId,
                                CommonConfig.SPODataDirName);
                            if (Common.Utils.SessionHelper.TryGetSession(
                            itemSession.SPOSession.SnapshotTime,
                            spoFolder,
                            new DateTimeUtil.DateTimeConverter(Collector.SettingsKeys.SnapshotStateInTimeDataFormat),
                            out Common.Session spoSession))
                            {
                                ISnapshotStorage<SPOSnapshot> storage = _createSPOSnapshotStorage(spoSession);
                                databaseSessionUploader.AddSnapshot(storage.Load(), scopeItem.FullName);
                                context.CancellationToken.ThrowIfCancellationRequested();
                            }
                        }
                    }

                    // All collected snapshots are sent in one call once every item has been
                    // processed.
                    databaseSessionUploader.UploadSession(context.CancellationToken);
                }
                catch (DbExceptionBase ex)
                {
                    Logger.Warning($"Has got Db error while uploading zero session {session.SnapshotTime}", ex);
                    // The health log message joins the exception's message with its inner
                    // exception's message, when there is one.
                    string message = Common.Properties.Resources.ErrorsUploadingSnapshot.AsFormat(ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
                    context.HealthLog.WriteEvent(Common.Logging.HealthLog.Events.CommonErrorAllItemsEvent(message));
                    // Throwing here skips the status update and SaveZeroSession, so the stored
                    // session is not overwritten and still holds the states it had before this
                    // run.
                    throw new HandledTeamsCollectorException(true);
                }
                finally
                {
                    // A failure in this cleanup is only logged, so it never hides the result of
                    // the upload or the exception raised above.
                    try
                    {
                        // Delete unused DB items even if the upload failed
                        databaseSessionManager.DeleteUnusedItems(context.ScopeItems.Select(si => si.FullName));
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning($"Failed to execute dbo.DeleteUnusedItemsEx", ex);
                    }
                }
            }

            try
            {
                // A status update failure is logged but not rethrown, so the session is still
                // saved below.
                _sitStateManager.UpdateDatabaseState(session.SnapshotTime);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to update database status", ex);
            }
            // Saves the session together with any fragment states changed by ResetState during
            // this run.
            sessionsStorage.SaveZeroSession(session);

            return CompletionCode.Success;
        }

        /// <summary>
        /// Has three outcomes. With no database session, every fragment is reset. With a database
        /// session older than the snapshot, only newer fragments are reset. Otherwise the run
        /// stops. Example: database time 10:00, snapshot 12:00, AAD fragment 11:00 and SPO fragment
        /// 09:00; only the AAD fragment becomes New.
        /// </summary>
        private bool NeedsToBeUpdated(DateTime? zeroSessionTime, SitSession session)
        {
            if (!zeroSessionTime.HasValue)
            {
                Logger.Info($"Previous session time is {session.LastUploadTime}" +
                    $", new zero session time is {session.SnapshotTime}" +
                    "; the session will be setup from scratch" +
                    " and it will take more time then usual.");
                ResetState(session);
                return true;
            }

            // Database session exists but is older than the collected snapshot: only fragments
            // newer than the database session are set back to New, so they are uploaded
            // again.
            if (zeroSessionTime < session.SnapshotTime)
            {
                Logger.Info($"Previous session time is {session.LastUploadTime}" +
                    $", new zero session time is {session.SnapshotTime}" +
                    $"; sessions in DB are older then zero session, updating their states to zero session time ({zeroSessionTime})");
                ResetState(session, fragment => zeroSessionTime < fragment.SnapshotTime);
                return true;
            }

            // Reached when the database session time is equal to or later than the collected
            // snapshot time, so there is nothing newer to load.
            Logger.Info($"SitSnapshoter was working with an outdated session ({session.SnapshotTime}) that was already uploaded. Stopping.");
            return false;
        }

        /// <summary>
        /// Matches every fragment, so all non-empty fragments become New.
        /// </summary>
        private void ResetState(SitSession session)
        {
            ResetState(session, fragment => true);
        }

        private void ResetState(SitSession session, Predicate<SitSessionFragment> predicate)
        {
            // The predicate is applied separately to the AAD and SPO fragment of each item.
            session.SessionsPerItem.ForEach(itm => ResetState(itm, predicate));
        }

        private void ResetState(SitItemSession itemSession, Predicate<SitSessionFragment> predicate)
        {
            // Resetting means marking a fragment New so the upload loop picks it up again;
            // Empty fragments are left alone because they have no snapshot to load.
            if (predicate(itemSession.AzureAdSession) && itemSession.AzureAdSession.State != SessionState.Empty)
            {
                itemSession.AzureAdSession.State = SessionState.New;
            }
            if (predicate(itemSession.SPOSession) && itemSession.SPOSession.State != SessionState.Empty)
            {
                itemSession.SPOSession.State = SessionState.New;
            }
        }
    }
}
