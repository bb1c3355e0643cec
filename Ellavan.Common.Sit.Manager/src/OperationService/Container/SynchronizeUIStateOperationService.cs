/*
 * Builds the container sessions state shown in the UI from two sources and hands it to
 * containerUIFacade. OperationCore fetches the remote storage sessions and passes them to
 * SetState. SetState reads the zero session's state and time, plus the uploaded historical session
 * times, from the container database facade. Uploaded times are marked Uploaded, and remote
 * sessions that are complete and not yet uploaded are marked ReadyToCommit. Both sets are merged
 * into one dictionary keyed by session time.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Database;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Sessions.Catalog;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.UI;
using Ellavan.Common.Sit.UI.SessionsState;
using System.Linq;
using Ellavan.Common.Sit.OperationService.Attempts;

namespace Ellavan.Common.Sit.Manager.OperationService.Container
{
    public class SynchronizeUIStateOperationService : OperationServiceCore
    {
        /// <summary>
        /// Adds one logging hook to the base ones: CheckRemoteStorageSessionFailed receives the
        /// creation time of a remote session whose check threw.
        /// </summary>
        public interface ILog : OperationServiceCore.ILog
        {
            void CheckRemoteStorageSessionFailed(DateTime sessionKey, Exception ex);
        }

        private readonly ILog log;
        private readonly IContainerUIFacade containerUIFacade;
        private readonly IProvider<IContainerSessions> remoteStorageSessionsProvider;
        private readonly IProvider<IContainerDatabaseFacade> containerDatabaseFacadeProvider;

        public SynchronizeUIStateOperationService(IContainerUIFacade containerUIFacade, IProvider<IContainerSessions> remoteStorageSessionsProvider,
            IProvider<IContainerDatabaseFacade> containerDatabaseFacadeProvider, ILog log, OperationKey key, IStorage<Attempt> currentAttemptStorage) : base(log, key, currentAttemptStorage)
        {
            this.log = log ?? throw new ArgumentNullException();
            this.containerUIFacade = containerUIFacade ?? throw new ArgumentNullException();
            this.remoteStorageSessionsProvider = remoteStorageSessionsProvider ?? throw new ArgumentNullException();
            this.containerDatabaseFacadeProvider = containerDatabaseFacadeProvider ?? throw new ArgumentNullException();
        }

        protected override void OperationCore(ICancellationToken cancellationToken)
        {
            var remoteStorageSessions = remoteStorageSessionsProvider.Get();
            SetState(remoteStorageSessions, cancellationToken);
        }

        private void SetState(IContainerSessions remoteStorageSessions, ICancellationToken cancellationToken)
        {
            var containerDatabaseFacade = containerDatabaseFacadeProvider.Get();
            var zeroSessionState = containerDatabaseFacade.GetZeroSessionState(cancellationToken);
            var zeroSessionTime = containerDatabaseFacade.GetZeroSessionDateTime(cancellationToken);
            // The uploaded times are used twice: here as Uploaded entries, and through their keys
            // as the exclusion list passed to CanBeCommitted for every remote item.
            var uploadedHistoricalSessions = containerDatabaseFacade.GetUploadedHistoricalSessions(cancellationToken).Select(sessionTime => new KeyValuePair<DateTime, SessionState>(sessionTime, SessionState.Uploaded));
            // This query is deferred, so CanBeCommitted and its logging run only when ToDictionary
            // enumerates it below.
            var remoteStorageHistoricalSessions = remoteStorageSessions.Items.Where(
                item => CanBeCommitted(item.Key.CreationTime, item.Value,
                    uploadedHistoricalSessions.Select(session => session.Key))).Select(
                item => new KeyValuePair<DateTime, SessionState>(item.Key.CreationTime, SessionState.ReadyToCommit));
            var storageSessions = uploadedHistoricalSessions.Concat(remoteStorageHistoricalSessions);
            // ToDictionary throws ArgumentException on a repeated time. A time that is both
            // uploaded locally and present remotely is filtered out of the remote set, so it
            // yields only the Uploaded entry.
            var historicalSessions = storageSessions.
                ToDictionary(item => item.Key, item => item.Value);
            var containerSessionState = new ContainerSessionsState(zeroSessionTime, zeroSessionState, historicalSessions);
            containerUIFacade.SetState(containerSessionState);
        }

        /// <summary>
        /// Returns true only for a remote session whose creation time is not in
        /// localDatabaseSessions and which reports itself complete. IsComplete is not called when
        /// the time is already known locally. Any exception is logged with the time and becomes
        /// false, so one unreadable remote session is left out instead of failing the whole
        /// synchronization.
        /// </summary>
        private bool CanBeCommitted(DateTime containerFileCreationTime, IHistoricalSession remoteStorageSession, IEnumerable<DateTime> localDatabaseSessions)
        {
            try
            {
                return !localDatabaseSessions.Contains(containerFileCreationTime) && remoteStorageSession.IsComplete();
            }
            catch (Exception ex)
            {
                log.CheckRemoteStorageSessionFailed(containerFileCreationTime, ex);
                return false;
            }
        }
    }
}
