/*
 * Moves complete historical sessions from local to remote container storage. OperationCore walks
 * the local sessions that pass CanBeUploaded. For each one it creates a remote session under the
 * same key, copies the local session into it and then deletes the local one. Failures from the
 * completeness check or the copy are logged per session and collected, so the remaining sessions
 * are still processed. If any failures were collected, one InternallyHandledOperationException
 * carrying all of them is thrown at the end.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Exceptions;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Sessions.Catalog;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Storage;
using System.Linq;
using Ellavan.Common.Sit.OperationService.Attempts;

namespace Ellavan.Common.Sit.Manager.OperationService.Container
{
    public class UploadHistoricalSessionOnRemoteStorageService : OperationServiceCore
    {
        public interface ILog : OperationServiceCore.ILog
        {
            void UploadHistoricalSessionOnRemoteStorageFailed(SessionKey sessionKey, Exception ex);
        }

        private readonly ILog log;
        private readonly IProvider<IContainerSessions> localStorageSessionsProvider;
        private readonly IProvider<IContainerSessions> remoteStorageSessionsProvider;

        public UploadHistoricalSessionOnRemoteStorageService(IProvider<IContainerSessions> localStorageSessionsProvider, IProvider<IContainerSessions> remoteStorageSessionsProvider, ILog log, OperationKey key, IStorage<Attempt> currentAttemptStorage) 
            : base(log, key, currentAttemptStorage)
        {
            this.log = log ?? throw new ArgumentNullException();
            this.localStorageSessionsProvider = localStorageSessionsProvider ?? throw new ArgumentNullException();
            this.remoteStorageSessionsProvider = remoteStorageSessionsProvider ?? throw new ArgumentNullException();
        }

        protected override void OperationCore(ICancellationToken cancellationToken)
        {
            // Shared with CanBeUploaded, which adds to it while the lazy Where filter runs during
            // the foreach.
            var exceptions = new List<Exception>();
            SessionKey sessionKey;
            var localStorageSessions = localStorageSessionsProvider.Get();
            var remoteStorageSessions = remoteStorageSessionsProvider.Get();
            foreach (var session in localStorageSessions.Items.Where(item => CanBeUploaded(item.Key, item.Value, exceptions)).ToCancellableEnumerable(cancellationToken))
            {
                IHistoricalSession historicalSession;
                sessionKey = session.Key;
                historicalSession = session.Value;
                try
                {
                    historicalSession.CopyTo(remoteStorageSessions.Create(sessionKey), cancellationToken);
                    // Deleting only after CopyTo returns keeps the local session when the copy
                    // throws, so it can be tried again on a later run.
                    localStorageSessions.Delete(sessionKey);
                }
                catch (Exception ex)
                {
                    log.UploadHistoricalSessionOnRemoteStorageFailed(sessionKey, ex);
                    exceptions.Add(ex);
                } 
            }
            if(!exceptions.IsEmpty())
                throw new InternallyHandledOperationException(exceptions);
        }

        /// <summary>
        /// Incomplete sessions are skipped without logging. Only an IsComplete call that throws
        /// counts as a failure; it is added to exceptions, which makes the operation throw at the
        /// end.
        /// </summary>
        private bool CanBeUploaded(SessionKey sessionKey, IHistoricalSession historicalSession, List<Exception> exceptions)
        {
            try
            {
                return historicalSession.IsComplete();
            }
            catch (Exception ex)
            {
                log.UploadHistoricalSessionOnRemoteStorageFailed(sessionKey, ex);
                exceptions.Add(ex);
                return false;
            }
        }
    }
}
