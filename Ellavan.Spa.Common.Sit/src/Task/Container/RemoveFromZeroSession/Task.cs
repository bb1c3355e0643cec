/*
 * Removes snapshots that are no longer needed from a container's zero session. A snapshot is kept
 * only when it is among the latest keys from SessionHelper, its item still appears in the
 * configuration, and it is younger than the retention period. Every other snapshot is deleted if
 * the synchronizer grants a removal lock. Cancellation propagates, while any other error is
 * registered as a failure for the chosen status context instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using Common.Logging;

using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Catalog.Session;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task.Status;


namespace Ellavan.Spa.Common.Sit.Task.Container.RemoveFromZeroSession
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
            if (!arguments.ConfigurationProvider.TryGet(out ContainerConfiguration containerConfiguration, out Exception ex))
                throw new OperationCanceledException(S._ ("Work is becoming a Container is not instantiated"), ex);

            if (!arguments.LocalSessionsProvider.TryGet(out IContainerSessionsExtended localSessions, out Exception ex1))
                throw new OperationCanceledException(S._ ("Work is becoming a Local sessions provider is not instantiated"), ex1);

            ContainerTaskManager.Context taskContext = arguments.IsForTeams ? ContainerTaskManager.Context.CollectTeams : ContainerTaskManager.Context.Collect;

            IDictionary<SnapshotKey, ISnapshotHolder> zeroSessionItems = localSessions.ZeroSession.Items;

            // Called without a lock filter, unlike the copy and upload tasks. Locking here happens
            // per snapshot, and only for snapshots about to be deleted.
            HashSet<SnapshotKey> lastSnapshotsKeys = SessionHelper.GetLastSnapshotsKeys(zeroSessionItems);
            
            logger.Debug( S._ ("Zero session snapshots:") + this.GetSnapshotsMessage(zeroSessionItems.Keys));
            logger.Debug(S._ ("Last written snapshots in zero session:") + this.GetSnapshotsMessage(lastSnapshotsKeys));
            logger.Debug(S._ ("Zero sessions synchronizer: ") + arguments.ZeroSessionSynchronizer.ToString());
            logger.Info(string.Format(S._ ("Work is becoming a Removing from zero session container {0}"), arguments.ContainerId));  

            try
            {
                foreach (KeyValuePair<SnapshotKey, ISnapshotHolder> zeroSessionItem in zeroSessionItems)
                {
                    //не удаляем, если 
                    //последнее обновление сделано менее, чем ZeroSessionSnapshotRetentionPeriod
                    if (lastSnapshotsKeys.Contains(zeroSessionItem.Key) && !this.IsHostNotProcessed(containerConfiguration.ItemConfigurationMap.Keys, zeroSessionItem.Key.ItemId) && !this.CheckSnapshotRetentionPeriod(containerConfiguration, zeroSessionItem.Key))
                        continue;

                    // Reached when the key is not among the latest, when its ItemId is absent from
                    // ItemConfigurationMap, or when its age exceeds the retention period. Example:
                    // with a one-day period, a latest snapshot three days old is removed and a
                    // one-hour-old latest one is kept. If the lock is refused, the snapshot is
                    // simply skipped.
                    if (arguments.ZeroSessionSynchronizer.TryLockSnapshotForRemoving(zeroSessionItem.Key))
                    {
                        try
                        {
                            localSessions.ZeroSession.Delete(zeroSessionItem.Key);
                            logger.Info(string.Format(S._ ("Work is becoming a Snapshot {0} deleted from zero session"), zeroSessionItem.Key));
                        }
                        finally
                        {
                            // Released in finally so that a failed Delete does not leave the
                            // snapshot locked for removal.
                            arguments.ZeroSessionSynchronizer.UnlockSnapshotAfterRemoving(zeroSessionItem.Key);
                        }
                    }
                }

                logger.Info(string.Format(S._ ("Work is becoming a Removing from zero session container {0} is finished"), arguments.ContainerId));
                statusRegistrator.AddContainerSucceeded(taskContext.ToString(), arguments.ContainerId);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown rather than recorded as a container failure.
                throw;
            }
            catch (Exception e1)
            {
                statusRegistrator.AddContainerFailed(taskContext.ToString(), arguments.ContainerId, e1);
            }
        }
        #endregion


        #region Private methods

        /// <summary>
        /// True when no key in the configuration map has this ItemId; such snapshots are removed
        /// even if they are the latest.
        /// </summary>
        private bool IsHostNotProcessed(ICollection<HostItemKey> collection, string hostId)
        {
            return collection.Select(key => key.ItemId).Contains(hostId) == false;
        }

        /// <summary>
        /// Проверка периода хранения снимка в Zero session
        /// </summary>
        private bool CheckSnapshotRetentionPeriod(ContainerConfiguration containerConfiguration, SnapshotKey snapshotKey)
        {
            // The comparison is strict, so a snapshot exactly as old as the period is still within
            // it. Time is converted to UTC first so that it can be compared with DateTime.UtcNow.
            return (DateTime.UtcNow - snapshotKey.Time.ToUniversalTime() > containerConfiguration.TimeoutsSettings.ZeroSessionSnapshotRetentionPeriod);
        }


        /// <summary>
        /// Builds debug text with each key preceded by a line break; an empty sequence yields an
        /// empty string.
        /// </summary>
        private string GetSnapshotsMessage(IEnumerable<SnapshotKey> snapshotKeys)
        {
            StringBuilder message = new StringBuilder();

            foreach (SnapshotKey snapshotKey in snapshotKeys)
                message.AppendLine().Append(snapshotKey.ToString());

            return message.ToString();
        }

        #endregion

        #region Fields

        private static ILog logger = LogManager.GetCurrentClassLogger();

        #endregion
    }
    #endregion
}
