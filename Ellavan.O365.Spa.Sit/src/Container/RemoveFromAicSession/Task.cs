 /*
  * Deletes snapshots from the zero session of a container's AIC sessions. TaskAction reads the
  * container configuration and the sessions, then checks every snapshot key. A key outside the set
  * of last keys is removed when its item is gone from the configuration or when it is older than
  * the retention period. A key in that set is removed only when its item is gone. Each delete runs
  * between a lock and an unlock on the synchronizer, and the whole pass is reported once to the
  * status registrator.
  */
 using global::Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog;
using Ellavan.Spa.Common.Sit.Catalog.Session;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Status;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SnapshotHolder = Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;


namespace Ellavan.O365.Spa.Sit.Container.RemoveFromAicSession
{
   internal class Task : NoReportTask<Arguments>
   {
      private static readonly ILog logger = LogManager.GetCurrentClassLogger();


      protected override void TaskAction(Arguments arguments, IStatusRegistrator statusRegistrator, CancellationToken cancellationToken)
      {
         // A missing configuration or session set aborts the task with OperationCanceledException,
         // which is rethrown below rather than recorded as a failed status.
         if (!arguments.ConfigurationProvider.TryGet(out var containerConfiguration, out var exception))
         {
            throw new OperationCanceledException("Cannot get a container configuration", exception);
         }

         if (!arguments.LocalSessionsProvider.TryGet(out var aicSessions, out var aicException))
         {
            throw new OperationCanceledException("Cannot get AIC sessions", aicException);
         }

         var zeroSessionSnapshotMap = aicSessions.ZeroSession.Items;
         // Keys in this set are never removed for age; only removal of their item from the
         // configuration lets them go.
         var lastKeysSet = SessionHelper.GetLastSnapshotsKeys(zeroSessionSnapshotMap);
         logger.Debug("snapshotsKeys:" + KeysToString(zeroSessionSnapshotMap.Keys));
         logger.Debug("lastKeysSet:" + KeysToString(lastKeysSet));
         logger.Debug("zeroSessionSynchronizer:" + arguments.ZeroSessionSynchronizer);
         try
         {
            foreach (var keyValuePair in zeroSessionSnapshotMap)
            {
               var key = keyValuePair.Key;

               // Example with a retention period of 7 days, for a key not in the last set whose
               // item is still configured: a snapshot taken 3 days ago is skipped, and one taken
               // 10 days ago goes on to be deleted.
               if (!lastKeysSet.Contains(key))
               {
                  if (!this.isItemWasDeleted(containerConfiguration.ItemConfigurationMap.Keys, key.ItemId)
                     && !this.isTimeToDeleteExpired(containerConfiguration.AicTimeoutsSettings.AicSessionSnapshotRetentionPeriod, key))
                  {
                     continue;
                  }
               }
               else if (!this.isItemWasDeleted(containerConfiguration.ItemConfigurationMap.Keys, key.ItemId))
               {
                  continue;
               }

               // If the synchronizer refuses the lock, the snapshot is left in place and is
               // considered again on a later run.
               if (!arguments.ZeroSessionSynchronizer.TryLockSnapshotForRemoving(key))
               {
                  continue;
               }

               logger.Info($"Snapshot can be removed since it is not locked:{arguments.ZeroSessionSynchronizer.GetSnapshotStatus(key)}");
               try
               {
                  aicSessions.ZeroSession.Delete(key);
               }
               finally
               {
                  // This runs even when Delete throws, so the lock taken above is always released.
                  arguments.ZeroSessionSynchronizer.UnlockSnapshotAfterRemoving(key);
               }
            }

            // Success is recorded once for the whole loop. Any other exception from a delete ends
            // the loop early and is recorded as a failure instead of propagating.
            statusRegistrator.AddContainerSucceeded(ContainerTaskManager.Context.RemovingOldAicSessions.ToString(), arguments.ContainerId);
         }
         catch (OperationCanceledException)
         {
            throw;
         }
         catch (Exception exception1)
         {
            statusRegistrator.AddContainerFailed(ContainerTaskManager.Context.RemovingOldAicSessions.ToString(), arguments.ContainerId, exception1);
         }
      }


      /// <summary>
      /// Returns true when no configured item key carries this ItemId, meaning the item is no
      /// longer in the container configuration.
      /// </summary>
      private bool isItemWasDeleted(ICollection<HostItemKey> itemsConfigrations, string itemId)
      {
         return !itemsConfigrations.Select(t => t.ItemId).Contains(itemId);
      }

      /// <summary>
      /// The key time is converted to UTC before the subtraction. An age exactly equal to the
      /// retention period does not count as expired.
      /// </summary>
      private bool isTimeToDeleteExpired(TimeSpan retentionPeriod, SnapshotHolder.SnapshotKey key)
      {
         var timeUtcNow = DateTime.UtcNow;
         var time = key.Time;
         return (timeUtcNow - time.ToUniversalTime()) > retentionPeriod;
      }


      /// <summary>
      /// Puts each key on its own line, with a leading line break. An empty source gives an empty
      /// string.
      /// </summary>
      private static string KeysToString(IEnumerable<SnapshotHolder.SnapshotKey> source)
      {
         var sb = new StringBuilder();

         foreach (var item in source)
         {
            sb.AppendLine().Append(item.ToString());
         }

         return sb.ToString();
      }
   }
}
