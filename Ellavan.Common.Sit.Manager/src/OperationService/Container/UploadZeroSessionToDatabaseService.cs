/*
 * Runs a container-level operation that has the database facade upload the zero session, and sends
 * each per-item problem the facade reports to this service's log as a warning or a failure.
 * OperationCore receives a cancellation token from OperationServiceCore and passes it straight to
 * the facade. The providers for the snapshot lifetime, the zero session and the actual items,
 * together with the snapshot synchronizer, feed a helper. For each actual item, that helper picks
 * the newest fully written snapshot that is still within the lifetime and can be locked for
 * upload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Database;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.Time;

namespace Ellavan.Common.Sit.Manager.OperationService.Container
{
    public class UploadZeroSessionToDatabaseService :
        Ellavan.Common.Sit.OperationService.OperationServiceCore
    {
        /// <summary>
        /// Log extensions for this operation; the bool results of ItemUploadFailed and
        /// ItemUploadWarning are returned unchanged through OnItemUploadWarning to the facade, so
        /// the log implementation decides what the facade receives.
        /// </summary>
        public interface ILog : OperationServiceCore.ILog
        {
            void CheckSnapshotFailed(ZeroSessionSnapshotKey key, Exception ex);

            bool ItemUploadFailed(ItemKey itemKey, Exception ex);

            bool ItemUploadWarning(ItemKey itemKey, Exception ex);
        }

        private readonly ILog log;
        private readonly IDateTime dateTime;
        private readonly IProvider<TimeSpan> snapshotDatabaseZeroSessionLifetimeProvider;
        private readonly IProvider<IZeroSession> zeroSessionProvider;
        private readonly IProvider<ICollection<ItemKey>> actualItemsProvider;
        private readonly ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer;
        private readonly IProvider<IContainerDatabaseFacade> containerDatabaseFacadeProvider;

        /// <summary>
        /// Every dependency except the clock must be non-null; a null clock falls back to
        /// SystemDateTime.Instance, which is the time source FillItemSnapshots reads.
        /// </summary>
        public UploadZeroSessionToDatabaseService(
            IProvider<TimeSpan> snapshotDatabaseZeroSessionLifetimeProvider,
            IProvider<IZeroSession> zeroSessionProvider,
            IProvider<ICollection<ItemKey>> actualItemsProvider,
            ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer,
            IProvider<IContainerDatabaseFacade> containerDatabaseFacadeProvider,
            ILog log,
            OperationKey key,
            IStorage<Attempt> currentAttemptStorage,
            IDateTime dateTime = null)
            : base(log, key, currentAttemptStorage)
        {
            if (snapshotDatabaseZeroSessionLifetimeProvider == null)
            {
                throw new ArgumentNullException("snapshotDatabaseZeroSessionLifetimeProvider");
            }

            if (zeroSessionProvider == null)
            {
                throw new ArgumentNullException("zeroSessionProvider");
            }

            if (actualItemsProvider == null)
            {
                throw new ArgumentNullException("actualItemsProvider");
            }

            if (zeroSessionSnapshotsSynchronizer == null)
            {
                throw new ArgumentNullException("zeroSessionSnapshotsSynchronizer");
            }

            this.containerDatabaseFacadeProvider = containerDatabaseFacadeProvider ??
                                                   throw new ArgumentNullException("containerDatabaseFacadeProvider");

            this.log = log ?? throw new ArgumentNullException("itemActDatabaseFacadeProvider");
            this.dateTime = dateTime ?? SystemDateTime.Instance;
            this.snapshotDatabaseZeroSessionLifetimeProvider = snapshotDatabaseZeroSessionLifetimeProvider;
            this.zeroSessionProvider = zeroSessionProvider;
            this.actualItemsProvider = actualItemsProvider;
            this.zeroSessionSnapshotsSynchronizer = zeroSessionSnapshotsSynchronizer;
        }

        protected override void OperationCore(Cancellation.ICancellationToken cancellationToken)
        {
            // The facade is taken from its provider on every run rather than at construction, so
            // each run uses whatever facade the provider currently returns.
            IContainerDatabaseFacade containerDatabaseFacade = containerDatabaseFacadeProvider.Get();
            containerDatabaseFacade.UploadZeroSession(OnItemUploadWarning, cancellationToken);
        }

        /// <summary>
        /// Callback handed to the facade: a Warning level goes to ItemUploadWarning, and every
        /// other level, not only errors, is logged through ItemUploadFailed.
        /// </summary>
        private bool OnItemUploadWarning(ItemKey itemKey, StatusLevel level, Exception ex)
        {
            if (level == StatusLevel.Warning)
            {
                return log.ItemUploadWarning(itemKey, ex);
            }

            return log.ItemUploadFailed(itemKey, ex);
        }

        private void FillItemSnapshots(Dictionary<ZeroSessionSnapshotKey, ISnapshotHolder> itemSnapshots)
        {
            // All inputs are read once per call, and timeNow is captured a single time so every
            // item is judged against the same instant.
            TimeSpan snapshotDatabaseZeroSessionLifetime = snapshotDatabaseZeroSessionLifetimeProvider.Get();
            IZeroSession zeroSession = zeroSessionProvider.Get();
            ICollection<ItemKey> actualItems = actualItemsProvider.Get();
            DateTime timeNow = dateTime.UtcNow;

            foreach (var actualItemKey in actualItems)
            {
                // Keeps zero-session entries whose key Equals the item key and whose age is at
                // most the lifetime, newest first; e.g. with a 2 h lifetime at 12:00, snapshots
                // collected at 10:30 (1.5 h old) or exactly 10:00 are kept, while one from 09:30
                // is dropped.
                var hourSnapshots = zeroSession.Items.Where(kvp => kvp.Key.Equals(actualItemKey))
                    .Where(kvp => (timeNow - kvp.Key.CollectTime) <= snapshotDatabaseZeroSessionLifetime)
                    .OrderByDescending(kvp => kvp.Key.CollectTime)
                    .ToList();

                for (int i = 0; i < hourSnapshots.Count; i++)
                {
                    var hourSnapshot = hourSnapshots[i];
                    // Because of the short-circuit, a lock is only attempted for a snapshot that
                    // reports itself fully written; a snapshot that is incomplete or cannot be
                    // locked is not added at this point.
                    if (!CheckCompleted(hourSnapshot.Key, hourSnapshot.Value) ||
                        !zeroSessionSnapshotsSynchronizer.TryLockSnapshotForUploadingToDatabase(hourSnapshot.Key))
                    {
                        if (i > 0)
                        {
                            var oneHourOlderSnapshot = hourSnapshots[i - 1];
                            if (CheckCompleted(oneHourOlderSnapshot.Key, oneHourOlderSnapshot.Value) &&
                                zeroSessionSnapshotsSynchronizer.TryLockSnapshotForUploadingToDatabase(
                                    oneHourOlderSnapshot.Key))
                            {
                                itemSnapshots.Add(oneHourOlderSnapshot.Key, oneHourOlderSnapshot.Value);
                                break;
                            }
                        }

                        continue;
                    }

                    // The first snapshot that passes both checks is added and the loop ends, so
                    // each item contributes at most one entry, and an item with no passing
                    // snapshot contributes none.
                    itemSnapshots.Add(hourSnapshot.Key, hourSnapshot.Value);
                    break;
                }
            }
        }

        /// <summary>
        /// An exception from IsFullyWritten is logged with the snapshot key and then treated as not
        /// completed, so one failing holder does not abort the selection for the remaining items.
        /// </summary>
        private bool CheckCompleted(ZeroSessionSnapshotKey key, ISnapshotHolder snapshotHolder)
        {
            try
            {
                return snapshotHolder.IsFullyWritten();
            }
            catch (Exception ex)
            {
                log.CheckSnapshotFailed(key, ex);

                return false;
            }
        }
    }
}
