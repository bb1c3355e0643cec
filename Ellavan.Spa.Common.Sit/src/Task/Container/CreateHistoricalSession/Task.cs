/*
 * Periodically copies the newest fully written snapshots of a container's zero session into a new
 * historical session. TaskAction loads configuration and local sessions, returns early unless the
 * configured period has passed since the stored last-creation time, and then locks the latest
 * snapshot keys through the synchronizer. CreateHistoricalSession copies each locked snapshot's
 * raw stream into the new session. On success the creation time is stored and success is
 * registered; any failure registers an error and deletes the new session. Unlocking is split
 * between the copy loop and TaskAction's catch block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Common.Logging;

using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Catalog.Session;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task.Status;


namespace Ellavan.Spa.Common.Sit.Task.Container.CreateHistoricalSession
{
    #region Task class

    internal class Task : FullTask<Arguments, Report>
    {
        #region Constructor

        public Task()
        {
        }

        #endregion

        #region Overriden methods

        protected override void TaskAction(Arguments arguments, ref Report report, IStatusRegistrator statusRegistrator, CancellationToken cancellationToken)
        {
            if (!arguments.ContainerConfigurationProvider.TryGet(out ContainerConfiguration containerConfiguration, out Exception ex))
                throw new OperationCanceledException(S._ ("Work is becoming a Container is not instantiated"), ex);

            if (!arguments.LocalSessionsProvider.TryGet(out IContainerSessionsExtended localSessions, out Exception ex1))
                throw new OperationCanceledException(S._ ("Work is becoming a Local sessions provider is not instantiated"), ex1);

            //если прошло меньше заданного периода с предыдущего переноса - то пропускаем
            if (!this.IsCreationPeriodExceeded(containerConfiguration.TimeoutsSettings.CreatingHistoricalSessionsPeriod, arguments.CollectionDataStorage, out DateTime creationTime))
                return;

            IDictionary<SnapshotKey, ISnapshotHolder> items = localSessions.ZeroSession.Items;

            // The synchronizer's lock method is passed in as a filter. Every key in the returned
            // set is later unlocked exactly once, either by the copy loop or by the catch block
            // below.
            HashSet<SnapshotKey> snapshotKeys = SessionHelper.GetLastSnapshotsKeys(items, arguments.ZeroSessionSynchronizer.TryLockSnapshotForCopyToHistoricalSession);
            
            if (snapshotKeys.Count == 0)
            {
                statusRegistrator.AddContainerSucceeded(ContainerTaskManager.Context.CreateHistoricalSession.ToString(), arguments.ContainerId); //возможно, что Zero session уже перенесли и нужно очистить статус об ошибках при переносе
                return;
            }

            // Kept separate from creationTime because the session is created and, on failure,
            // deleted by this timestamp, while creationTime is what gets stored and reported.
            var historicalSessionCreationDateTime = DateTime.UtcNow;
            ISession newSession = null;

            try
            {
                newSession = localSessions.Create(historicalSessionCreationDateTime);

                this.CreateHistoricalSession(newSession, snapshotKeys, items, arguments.ZeroSessionSynchronizer);
                this.SaveLastHistoricalSessionCreationDate(creationTime, arguments.CollectionDataStorage);

                statusRegistrator.AddContainerSucceeded(ContainerTaskManager.Context.CreateHistoricalSession.ToString(), arguments.ContainerId);
                report.HistoricalSessionCreated = true;
                report.CreatedHistoricalSessionDateTime = creationTime;
            }
            catch (Exception e)
            {
                statusRegistrator.AddContainerFailed(ContainerTaskManager.Context.CreateHistoricalSession.ToString(), arguments.ContainerId, e);
                // Deletes the partially filled session using the same timestamp it was created
                // with. The exception is recorded but not rethrown, so the task itself ends
                // normally.
                localSessions.Delete(historicalSessionCreationDateTime);

                // If Create threw, the copy loop never ran and no lock has been released yet, so
                // all keys are unlocked here. Once the session exists, the copy loop has already
                // released them.
                if (newSession == null)
                {
                    foreach (SnapshotKey lockedKey in snapshotKeys)
                        arguments.ZeroSessionSynchronizer.UnlockSnapshotAfterCopyToHistoricalSession(lockedKey);
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Copies each locked snapshot that is still in the zero session and is fully written;
        /// missing or unfinished ones are skipped but still unlocked. If a copy fails, that target
        /// entry is removed, the keys not yet visited are unlocked and the exception propagates to
        /// TaskAction, so MarkAsComplete is not reached.
        /// </summary>
        private void CreateHistoricalSession(ISession newSession, HashSet<SnapshotKey> snapshotKeys, IDictionary<SnapshotKey, ISnapshotHolder> items, ZeroSessionSnapshotsSynchronizer synchronizer)
        {
            SnapshotKey actualKey = null;
            var visitedKeys = new HashSet<SnapshotKey>();
            ISnapshotHolder targetHolder = null;

            foreach (SnapshotKey snapshotKey in snapshotKeys)
            {
                actualKey = snapshotKey;
                visitedKeys.Add(actualKey);

                try
                {
                    if (items.TryGetValue(actualKey, out ISnapshotHolder sourceHolder) && sourceHolder.IsFullyWritten())
                    {
                        targetHolder = newSession.Create(actualKey);

                        using (Stream stream = sourceHolder.CreateRawReader())
                        {
                            using (Stream resultStream = targetHolder.CreateRawWriter())
                            {
                                StreamUtils.CopyTo(stream, resultStream, BufferSize);
                            }

                            // Called only after the writer's using block has ended, so the target
                            // is marked only once the copy has returned without error.
                            targetHolder.MarkAsFullyWritten();
                        }
                    }
                }
                catch (Exception e)
                {
                    newSession.Delete(actualKey);

                    this._log.Info(string.Format(S._ ("Unhandled exception in CreateHistoricalSession container task (unable to copy {0})."), e));

                    foreach (SnapshotKey remainingKey in snapshotKeys)
                    {
                        if (!visitedKeys.Contains(remainingKey))
                            synchronizer.UnlockSnapshotAfterCopyToHistoricalSession(remainingKey);
                    }
                    throw;
                }
                finally
                {
                    // Every key returned by the locking pass reaches this unlock as the loop
                    // visits it. Keys after a failing one are unlocked in the catch block.
                    synchronizer.UnlockSnapshotAfterCopyToHistoricalSession(actualKey);
                }
            }

            newSession.MarkAsComplete();
        }

        /// <summary>
        /// Returns true only when strictly more than timeout has passed since the stored
        /// last-creation time, and hands back the current UTC time to be stored on success. When no
        /// time is stored yet, now is stored and the difference is zero, so with a non-negative
        /// timeout the first run creates nothing. Example: with timeout 1h and last 10:00, a run at
        /// 11:30 gives 1h30 &gt; 1h, which is true; a run at 11:00 gives exactly 1h, which is
        /// false.
        /// </summary>
        private bool IsCreationPeriodExceeded(TimeSpan timeout, CollectionDataStorage collectionDataStorage, out DateTime currentDate)
        {
            currentDate = DateTime.UtcNow;

            DateTime lastDate = collectionDataStorage.GetLastHistoricalSessionCreated();
            if (lastDate == default)
            {
                lastDate = currentDate;
                collectionDataStorage.SetLastHistoricalSessionCreated(lastDate);
            }

            TimeSpan timeSpan = currentDate - lastDate;
            return timeSpan > timeout;
        }

        private void SaveLastHistoricalSessionCreationDate(DateTime date, CollectionDataStorage storage)
        {
            storage.SetLastHistoricalSessionCreated(date);
        }

        #endregion

        #region Fields

        /// <summary>
        /// 4096, passed to StreamUtils.CopyTo for each snapshot copy.
        /// </summary>
        private readonly int BufferSize = 1024 * 4;
        private readonly ILog _log = LogManager.GetCurrentClassLogger();

        #endregion
    }

    #endregion
}
