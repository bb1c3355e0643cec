/*
 * Copies each complete local session to remote storage, one snapshot at a time, then deletes the
 * local session and records its key in the report. A failure in one session is collected rather
 * than thrown. The partial remote session is then removed and the loop goes on. After the loop the
 * container is registered as failed once per collected exception, or as succeeded if there were
 * none. If a sessions provider cannot be obtained, an OperationCanceledException is raised and
 * propagates out of TaskAction, while any other escaping exception is registered as a single
 * failure.
 */
using System;
using System.Collections.Generic;

using Common.Logging;

using Ellavan.Spa.Common;

using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;

using Ellavan.Spa.Common.Sit.Catalog.Session;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Common.Sit.Task.Container.UploadToRemoteStorage
{
    #region Task

    internal class Task : FullTask<Arguments, Report>
    {
        #region Data

        /// <summary>
        /// Buffer size for stream copies in bytes: 4 * 1024 = 4096.
        /// </summary>
        private readonly int bufferSize = 4 * 1024;

        private ILog log = LogManager.GetCurrentClassLogger();

        #endregion

        #region FullTask overriding

        protected override void TaskAction(Arguments arguments, ref Report report, IStatusRegistrator statusRegistrator, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                var exceptions = new List<Exception>();

                // Per-session errors go into exceptions instead of being thrown, so one bad
                // session does not stop the others from uploading.
                UploadSessions(arguments.LocalSessionsProvider, arguments.RemoteSessionsProvider, report, exceptions);

                RestAllStatusRegistratorIfNecessary(exceptions, statusRegistrator, arguments.ContainerId);
            }
            catch (OperationCanceledException)
            {
                // Rethrown so that cancellation reaches the caller instead of being recorded as a
                // container failure; this includes the cancellation raised when a provider is
                // unavailable.
                throw;
            }
            catch (Exception exception)
            {
                // Catches anything else that escapes UploadSessions, such as an error while
                // enumerating local sessions, and records it as one failure.
                statusRegistrator.AddContainerFailed(ContainerTaskManager.Context.UploadToRemoteStorage.ToString(), arguments.ContainerId , exception);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Registers one failure entry per collected exception and returns. Success is registered
        /// only when the list is empty, so a container gets either failures or a single success,
        /// never both.
        /// </summary>
        private void RestAllStatusRegistratorIfNecessary(IList<Exception> exceptions, IStatusRegistrator statusRegistrator, Guid containerId)
        {
            if (exceptions.Count > 0)
            {
                foreach (var exception in exceptions)
                {
                    statusRegistrator.AddContainerFailed(ContainerTaskManager.Context.UploadToRemoteStorage.ToString(), containerId, exception);
                }

                return;
            }

            statusRegistrator.AddContainerSucceeded(ContainerTaskManager.Context.UploadToRemoteStorage.ToString(), containerId);
        }

        private void UploadSessions(IProvider<IContainerSessionsExtended> localSessionsProvider, IProvider<IContainerSessions> remoteSessionsProvider, Report report, IList<Exception> exceptions)
        {
            IContainerSessionsExtended localSessions;
            Exception ex;
            
            if (!(localSessionsProvider.TryGet(out localSessions, out ex)))
            {
                throw new OperationCanceledException(AppSettings.Current.TaskOtherSessionErrorMessage, ex);
            }

            foreach (var sessionPair in localSessions.Items)
            {
                // Incomplete local sessions are skipped and left in local storage untouched.
                if (!sessionPair.Value.IsComplete())
                {
                    continue;
                }

                ISession remoteSession;
                
                try
                {
                    remoteSession = CreateOrGetSessionLoc(remoteSessionsProvider, sessionPair.Key);
                    
                    ProcessSnapshots(sessionPair.Value, remoteSession);

                    // The remote session is completed before the local one is deleted. If anything
                    // up to and including that deletion throws, the catch removes the remote
                    // session, so the local session stays in place.
                    remoteSession.MarkAsComplete();

                    DeleteSessionLoc(localSessionsProvider, sessionPair.Key);

                    report.UploadedHistoricalSessions.Add(sessionPair.Key);
                }
                catch (Exception exception)
                {
                    // Removes the whole remote session, including snapshots copied before the
                    // error. A cancellation thrown inside the try lands here like any other error.
                    // If the remote provider is unavailable at this point, the new
                    // OperationCanceledException escapes the loop and cancels the task.
                    DeleteSessionLoc(remoteSessionsProvider, sessionPair.Key);

                    exceptions.Add(exception);
                }
            }
        }

        /// <summary>
        /// Fetches the sessions container again and deletes the session with the given key. If the
        /// provider is unavailable, an OperationCanceledException with the other-session message is
        /// thrown; the remote overload below does the same with the original-session message.
        /// </summary>
        private static void DeleteSessionLoc(IProvider<IContainerSessionsExtended> localSessionsProvider, DateTime key)
        {
            IContainerSessionsExtended container;
            
            Exception ex;

            if (!(localSessionsProvider.TryGet(out container, out ex)))
            {
                throw new OperationCanceledException(AppSettings.Current.TaskOtherSessionErrorMessage, ex);
            }
            
            container.Delete(key);
        }
        private static void DeleteSessionLoc(IProvider<IContainerSessions> remoteSessionsProvider, DateTime key)
        {
            IContainerSessions container;
            
            Exception ex;

            if (!(remoteSessionsProvider.TryGet(out container, out ex)))
            {
                throw new OperationCanceledException(AppSettings.Current.TaskOriginalSessionErrorMessage, ex);
            }
            
            container.Delete(key);        
        }

        /// <summary>
        /// Reuses an existing remote session with the same key, so fully written snapshots from an
        /// earlier attempt are kept; a new session is created only when none exists.
        /// </summary>
        private static ISession CreateOrGetSessionLoc(IProvider<IContainerSessions> remoteSessionsProvider, DateTime key)
        {
            IContainerSessions container;

            Exception ex;

            if (!(remoteSessionsProvider.TryGet(out container, out ex)))
            {
                throw new OperationCanceledException(AppSettings.Current.TaskOriginalSessionErrorMessage, ex);
            }

            ISession session;

            if (!(container.Items.TryGetValue(key, out session)))
            {
                session = container.Create(key);
            }

            return session;
        }

        /// <summary>
        /// For each local snapshot: if it is missing remotely, it is uploaded; if it is present but
        /// not fully written, it is deleted and uploaded again; if it is fully written, it is
        /// skipped. A rerun therefore copies only what is missing or incomplete.
        /// </summary>
        private void ProcessSnapshots(ISession localSession, ISession remoteSession)
        {
            foreach (var snapshotHolder in localSession.Items)
            {
                ISnapshotHolder remoteHolder;
                
                if (!remoteSession.Items.TryGetValue(snapshotHolder.Key, out remoteHolder))
                {
                    ProcessSnapshot(remoteSession, snapshotHolder.Key, snapshotHolder.Value);
                    
                    continue;
                }
                
                if (!remoteHolder.IsFullyWritten())
                {
                    remoteSession.Delete(snapshotHolder.Key);
                    
                    ProcessSnapshot(remoteSession, snapshotHolder.Key, snapshotHolder.Value);
                }
            }
        }

        /// <summary>
        /// Creates the remote holder and streams the local raw data into it. The holder is marked
        /// fully written only after both streams are disposed. On any error the half-written holder
        /// is deleted, the error is logged and it is rethrown, which fails the whole session.
        /// </summary>
        private void ProcessSnapshot(ISession remoteSession, SnapshotKey key, ISnapshotHolder localHolder)
        {
            ISnapshotHolder remoteHolder = remoteSession.Create(key);

            try
            {
                System.IO.Stream readerStream = null;
                
                using (var stream = localHolder.CreateRawReader())
                {
                    readerStream = stream;

                    using (var writerStream = remoteHolder.CreateRawWriter())
                    {
                        StreamUtils.CopyTo(readerStream, writerStream, bufferSize);
                    }
                }

                remoteHolder.MarkAsFullyWritten();
            }
            catch (Exception exception)
            {
                remoteSession.Delete(key);
            
                log.Error($"Unable to upload snapshot to remote storage with {exception}");

                throw;
            }
        }

        #endregion
    }

    #endregion
}
