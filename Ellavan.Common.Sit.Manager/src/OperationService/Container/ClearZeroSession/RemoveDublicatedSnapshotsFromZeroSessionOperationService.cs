/*
 * Trims the zero session so that each item keeps only its most recently collected, fully written
 * snapshot. OperationCore gets the session from its provider and keeps only the entries whose
 * holder reports fully written. It groups them by ItemKey, sorts each group newest first and
 * deletes every entry after the first. Each deletion runs under the synchronizer's remove lock. A
 * failure is logged for that one snapshot, and the loop goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Sessions.Catalog;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession
{
	public class RemoveDublicatedSnapshotsFromZeroSessionOperationService
		: OperationServiceCore
	{
		public RemoveDublicatedSnapshotsFromZeroSessionOperationService
		(
			IProvider<IZeroSession> zeroSessionProvider,
			ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer,
			ILog log,
			OperationKey key,
			IStorage<Attempt> currentAttemptStorage
		)
			: base(log, key, currentAttemptStorage)
		{
			if (log == null)
				throw new ArgumentNullException("log");
			if (zeroSessionProvider == null)
				throw new ArgumentNullException("zeroSessionProvider");
			if (zeroSessionSnapshotsSynchronizer == null)
				throw new ArgumentNullException("zeroSessionSnapshotsSynchronizer");

			this.log = log;
			this.zeroSessionProvider = zeroSessionProvider;
			this.zeroSessionSnapshotsSynchronizer = zeroSessionSnapshotsSynchronizer;
		}

		protected override void OperationCore(ICancellationToken cancellationToken)
		{
			IZeroSession zeroSession = zeroSessionProvider.Get();

			// A holder whose IsFullyWritten check throws counts as not written, so it is neither
			// kept as the newest nor deleted.
			IEnumerable<KeyValuePair<ZeroSessionSnapshotKey, ISnapshotHolder>> collection = zeroSession.Items.Where(o => IsFullyWritten(o.Key, o.Value));

			foreach (IGrouping<ItemKey, KeyValuePair<ZeroSessionSnapshotKey, ISnapshotHolder>> Items in collection.GroupBy(o => o.Key.ItemKey))
			{
				// Example: one item has snapshots with CollectTime T1 < T2 < T3; T3 is kept and
				// T1, T2 are removed. OrderByDescending is stable, so on equal times the first one
				// enumerated is kept.
				foreach (KeyValuePair<ZeroSessionSnapshotKey, ISnapshotHolder> snapshotHolder in Items.OrderByDescending(o => o.Key.CollectTime).Skip(1))
				{
					try
					{
						TryRemoveSnapshot(zeroSession, snapshotHolder.Key);
					}
					catch (Exception ex)
					{
						log.RemoveDuplicatedSnapshotFailed(snapshotHolder.Key, ex);
					}
				}
			}
		}

		/// <summary>
		/// Deletes only if the synchronizer grants the lock; a refused lock leaves the snapshot in
		/// place without any error. The flag makes the unlock run only after a granted lock, even
		/// when Delete throws.
		/// </summary>
		private void TryRemoveSnapshot(IZeroSession zeroSession, ZeroSessionSnapshotKey zeroSnapshotKey)
		{
			bool collectUnitIsLocked = false;

			try
			{
				if (zeroSessionSnapshotsSynchronizer.TryLockSnapshotForRemoving(zeroSnapshotKey))
				{
					collectUnitIsLocked = true;

					zeroSession.Delete(zeroSnapshotKey);
				}
			}
			finally
			{
				if (collectUnitIsLocked)
					zeroSessionSnapshotsSynchronizer.UnlockSnapshotAfterRemoving(zeroSnapshotKey);
			}
		}

		/// <summary>
		/// Turns a throwing check into false so one faulty holder cannot abort the whole LINQ
		/// query; the failure is reported through the removal-failure log method.
		/// </summary>
		private bool IsFullyWritten(ZeroSessionSnapshotKey key, ISnapshotHolder snapshot)
		{
			try
			{
				return snapshot.IsFullyWritten();
			}
			catch (Exception ex)
			{
				log.RemoveDuplicatedSnapshotFailed(key, ex);
				return false;
			}
		}

		private readonly ILog log;
		private readonly IProvider<IZeroSession> zeroSessionProvider;
		private readonly ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer;

		public interface ILog : OperationServiceCore.ILog
		{
			void RemoveDuplicatedSnapshotFailed(ZeroSessionSnapshotKey zeroSesionSnapshotKey, Exception ex);
		}
	}
}
