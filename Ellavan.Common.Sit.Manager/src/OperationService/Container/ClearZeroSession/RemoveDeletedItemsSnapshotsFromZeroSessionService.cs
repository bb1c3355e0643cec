/*
 * Deletes from the zero session the snapshots whose items no longer appear among the actual items.
 * Each run reads the zero session and the actual item keys, then walks the zero session's snapshot
 * keys that have no matching item. For each one it tries to take the synchronizer's removal lock,
 * and only when the lock is granted is the snapshot deleted and the lock released afterwards. A
 * failure on one snapshot is logged through the nested ILog, and the loop moves on to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession
{
    public class RemoveDeletedItemsSnapshotsFromZeroSessionService : OperationServiceCore
    {
        /// <summary>
        /// Extends the base log with a per-snapshot failure entry, so an error on a single snapshot
        /// is recorded without ending the run.
        /// </summary>
        public interface ILog : OperationServiceCore.ILog
        {
            void RemoveDeletedItemSnapshotFailed(ZeroSessionSnapshotKey zeroSessionSnapshotKey, Exception ex);
        }

        /// <summary>
        /// Kept with the nested ILog type because the base receives it only as
        /// OperationServiceCore.ILog, and RemoveDeletedItemSnapshotFailed is declared only on the
        /// nested interface.
        /// </summary>
        private readonly ILog _log;

        private readonly IProvider<IZeroSession> _zeroSessionProvider;
        private readonly IProvider<ICollection<ItemKey>> _actualItemsProvider;
        private readonly ZeroSessionSnapshotsSynchronizer _zeroSessionSnapshotsSynchronizer;

        public RemoveDeletedItemsSnapshotsFromZeroSessionService(
            IProvider<IZeroSession> zeroSessionProvider,
            IProvider<ICollection<ItemKey>> actualItemsProvider,
            ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer,
            ILog log,
            OperationKey key,
            IStorage<Attempt> currentAttemptStorage) : base(log, key, currentAttemptStorage)
        {
            _log = log ?? throw new ArgumentNullException("log");
            _zeroSessionProvider = zeroSessionProvider ?? throw new ArgumentNullException("zeroSessionProvider");
            _actualItemsProvider = actualItemsProvider ?? throw new ArgumentNullException("actualItemsProvider");
            _zeroSessionSnapshotsSynchronizer = zeroSessionSnapshotsSynchronizer
                                                ?? throw new ArgumentNullException("zeroSessionSnapshotsSynchronizer");
        }

        protected override void OperationCore(ICancellationToken cancellationToken)
        {
            IZeroSession zeroSession = _zeroSessionProvider.Get();

            ICollection<ItemKey> actualItemKeysSet = _actualItemsProvider.Get();

            // Contains runs once per snapshot key, so its cost depends on the collection type the
            // provider returns. A snapshot whose item key is present is left untouched.
            foreach (var snapshotKey in zeroSession.Items.Keys
                .Where(x => !actualItemKeysSet.Contains(x.ItemKey))
                .ToCancellableEnumerable(cancellationToken))
            {
                try
                {
                    ProcessZeroSessionSnapshot(zeroSession, snapshotKey);
                }
                catch (Exception e)
                {
                    _log.RemoveDeletedItemSnapshotFailed(snapshotKey, e);
                }
            }
        }

        private void ProcessZeroSessionSnapshot(IZeroSession zeroSession, ZeroSessionSnapshotKey snapshotKey)
        {
            // Set only after the lock is granted, so the finally block unlocks exactly when
            // TryLockSnapshotForRemoving returned true, even if Delete throws.
            bool processingInZeroSession = false;

            try
            {
                bool isReady = _zeroSessionSnapshotsSynchronizer.TryLockSnapshotForRemoving(snapshotKey);

                if (!isReady) return;

                processingInZeroSession = true;

                zeroSession.Delete(snapshotKey);
            }
            finally
            {
                if (processingInZeroSession)
                    _zeroSessionSnapshotsSynchronizer.UnlockSnapshotAfterRemoving(snapshotKey);
            }
        }
    }
}
