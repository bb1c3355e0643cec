/*
 * Builds a completed historical session on local storage from the newest usable zero-session
 * snapshot of each current item. Each run first deletes sessions that report themselves
 * incomplete, then collects and locks one snapshot per item through the synchronizer. It creates a
 * session only when at least one collected snapshot is newer than the stored record of the last
 * session for its item. Every lock taken is released in a finally block, and the keys of the new
 * session are saved as the next run's baseline.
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
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.ContainerSessions.Extended;
using Ellavan.Common.Sit.Sessions.Session;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.Manager.OperationService.Container
{
	public class CreateHistoricalSessionOnLocalStorageService : OperationServiceCore
	{

		/// <summary>
		/// Log hooks for skipped items, missed sessions and failures that the service absorbs
		/// instead of throwing.
		/// </summary>
		public interface ILog : OperationServiceCore.ILog
		{
			void HistoricalSessionNoSuitableSnapshotForItemHasBeenFound(ItemKey itemKey);
			void HistoricalSessionCreationHasBeenMissed(IList<ZeroSessionSnapshotKey> zeroSessionSnapshots,
				IList<HistoricalSessionSnapshotKey> lastCreatedHistoricalSessionSnapshots);
			void CheckSnapshotFailed(ZeroSessionSnapshotKey key, Exception ex);
			void DeleteBrokenHistoricalSessionsFailed(SessionKey sessionKey, Exception ex);
		}

		protected ILog log;
		private readonly IProvider<TimeSpan> historicalSessionSnapshotLifetime;
		private readonly IProvider<ICollection<ItemKey>> actualItemsProvider;
		private readonly ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotSynchronizer;
		private readonly IProvider<IContainerSessionsExtended> localSessionStorageProvider;
		/// <summary>
		/// Keys of the snapshots copied into the last created session; their collect times are the
		/// baseline for deciding whether a new session is needed.
		/// </summary>
		private readonly IStorage<IList<HistoricalSessionSnapshotKey>> lastCreatedHistoricalSessionSnapshotsStorage;

		public CreateHistoricalSessionOnLocalStorageService(IProvider<TimeSpan> historicalSessionSnapshotLifetime,
			IProvider<ICollection<ItemKey>> actualItemsProvider,
			ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotSynchronizer,
			IProvider<IContainerSessionsExtended> localSessionStorageProvider,
			IStorage<IList<HistoricalSessionSnapshotKey>> lastCreatedHistoricalSessionSnapshotsStorage,
			ILog log, OperationKey key, IStorage<Attempt> currentAttemptStorage) : base(log, key, currentAttemptStorage)
		{
			// Every dependency is required up front, so a missing one fails at construction rather
			// than during a run.
			this.historicalSessionSnapshotLifetime = historicalSessionSnapshotLifetime ?? throw new ArgumentNullException(nameof(historicalSessionSnapshotLifetime));
			this.actualItemsProvider = actualItemsProvider ?? throw new ArgumentNullException(nameof(actualItemsProvider));
			this.zeroSessionSnapshotSynchronizer = zeroSessionSnapshotSynchronizer ?? throw new ArgumentNullException(nameof(zeroSessionSnapshotSynchronizer));
			this.localSessionStorageProvider = localSessionStorageProvider ?? throw new ArgumentNullException(nameof(localSessionStorageProvider));
			this.lastCreatedHistoricalSessionSnapshotsStorage = lastCreatedHistoricalSessionSnapshotsStorage ?? throw new ArgumentNullException(nameof(lastCreatedHistoricalSessionSnapshotsStorage));
			this.log = log ?? throw new ArgumentNullException(nameof(log));
		}

		// Lost from the decompiled class: the run that joins its two parts. Broken (incomplete)
		// sessions are removed first, then a new one is made from the zero session.
		protected override void OperationCore(ICancellationToken cancellationToken)
		{
			var sessions = localSessionStorageProvider.Get();
			DeleteBrokenSessions(sessions, cancellationToken);
			CreateHistoricalSession(sessions, cancellationToken);
		}

		private void CreateHistoricalSession(IContainerSessionsExtended sessions, ICancellationToken token)
		{
			var snapshots = new Dictionary<ZeroSessionSnapshotKey, ISnapshotHolder>();
			var lastCreatedSnapshots = lastCreatedHistoricalSessionSnapshotsStorage.Load();
			// An empty record marks a first run, where missing snapshots and skipped creation are
			// expected, so their log calls are suppressed.
			var noPreviousSession = lastCreatedSnapshots.IsEmpty();
			try
			{
				CollectSnapshots(snapshots, sessions.ZeroSession, noPreviousSession);
				// On an empty dictionary this is false, so CreateSession never reaches Max with no
				// snapshots.
				if (HasNewerSnapshots(snapshots, lastCreatedSnapshots))
				{
					CreateSession(sessions, snapshots, token);
				}
				else if (!noPreviousSession)
				{
					log.HistoricalSessionCreationHasBeenMissed(snapshots.Keys.ToList(), lastCreatedSnapshots);
				}
			}
			finally
			{
				// Only snapshots that were locked are added to the dictionary, so exactly those
				// locks are released, even if copying throws.
				Execute.ForAll(snapshots.Keys, UnlockSnapshot);
			}
		}

		private void CollectSnapshots(IDictionary<ZeroSessionSnapshotKey, ISnapshotHolder> snapshots, IZeroSession zeroSession, bool noPreviousSession)
		{
			var items = actualItemsProvider.Get();
			historicalSessionSnapshotLifetime.Get();
			foreach (var item in items)
			{
				var itemKey = item;
				// Newest first, so the loop settles on the most recent snapshot that is fully
				// written and can be locked.
				var itemSnapshots = zeroSession.Items
					.Where(snapshot => snapshot.Key.ItemKey.Equals(itemKey))
					.OrderByDescending(snapshot => snapshot.Key.CollectTime)
					.ToList();
				for (var cacheIndex = 0; cacheIndex < itemSnapshots.Count; cacheIndex++)
				{
					var current = itemSnapshots[cacheIndex];
					if (IsSnapshotFullyWritten(current.Key, current.Value) && zeroSessionSnapshotSynchronizer.TryLockSnapshotForCopyToHistoricalSession(current.Key))
					{
						snapshots.Add(itemSnapshots[cacheIndex]);
						break;
					}

					// Index 0 has no newer neighbour to fall back on.
					if (cacheIndex <= 0)
					{
						continue;
					}

					// When the current snapshot is unusable, the next-newer one is checked and
					// locked again, since its write or lock state may have changed since the
					// previous iteration.
					var cacheKey = itemSnapshots[cacheIndex - 1].Key;
					if (!IsSnapshotFullyWritten(cacheKey, itemSnapshots[cacheIndex - 1].Value))
					{
						continue;
					}

					if (!zeroSessionSnapshotSynchronizer.TryLockSnapshotForCopyToHistoricalSession(itemSnapshots[cacheIndex - 1].Key))
					{
						continue;
					}

					snapshots.Add(itemSnapshots[cacheIndex - 1]);
					break;
				}

				// An item that ends with no snapshot is logged but still left out of the session.
				if(!snapshots.Any(snapshot => snapshot.Key.ItemKey.Equals(itemKey)) && !noPreviousSession)
				{
					log.HistoricalSessionNoSuitableSnapshotForItemHasBeenFound(itemKey);
				}
			}
		}

		private bool HasNewerSnapshots(IDictionary<ZeroSessionSnapshotKey, ISnapshotHolder> snapshots, IList<HistoricalSessionSnapshotKey> lastCreatedSnapshots)
		{
			// A missing baseline for an item falls back to default(DateTime), so any snapshot of a
			// new item counts as newer. Example: stored A at t=10, collected A at t=12 gives true.
			return snapshots.Any(snapshot => snapshot.Key.CollectTime > (lastCreatedSnapshots.FirstOrDefault(key => key.ItemKey.Equals(snapshot.Key.ItemKey))?.CollectTime ?? default(DateTime)));
		}

		private void CreateSession(IContainerSessionsExtended sessions, Dictionary<ZeroSessionSnapshotKey, ISnapshotHolder> snapshots, ICancellationToken token)
		{
			// The session is keyed by the latest collect time, so snapshots at t=3 and t=7 give
			// key 7.
			var maxSessionCreationTime = snapshots.Max(snapshot => snapshot.Key.CollectTime);
			var session = sessions.Create(new SessionKey(maxSessionCreationTime));
			foreach (var zeroSessionSnapshot in snapshots)
			{
				var historicalSnapshot = session.Create(HistoricalSessionSnapshotKey.Create(zeroSessionSnapshot.Key));
				zeroSessionSnapshot.Value.CopyTo(historicalSnapshot, token);
			}
			// Marked complete only after every copy succeeds; if a copy throws, the session stays
			// incomplete and the next run's DeleteBrokenSessions removes it.
			session.MarkAsComplete();
			// The baseline is saved only after completion, so a failed copy leaves the old
			// baseline and creation is retried.
			lastCreatedHistoricalSessionSnapshotsStorage.Save(session.Items.Select(item => item.Key).ToList());
		}

		private bool IsSnapshotFullyWritten(ZeroSessionSnapshotKey key, ISnapshotHolder holder)
		{
			try
			{
				// A failing check is logged and the snapshot is treated as unusable, so the search
				// moves on.
				return holder.IsFullyWritten();
			}
			catch (Exception ex)
			{
				log.CheckSnapshotFailed(key, ex);
				return false;
			}
		}

		private void DeleteBrokenSessions(IContainerSessionsExtended sessions, ICancellationToken token)
		{
			KeyValuePair<SessionKey, IHistoricalSession> brokenSession = default;
			Exception error = default;
			// The broken sessions are filtered lazily while the token is checked during
			// enumeration. A failed delete is logged and the loop continues with the remaining
			// sessions.
			foreach (var session in sessions.Items.Where(item => IsSessionBroken(item.Key, item.Value)).ToCancellableEnumerable(token))
			{
				brokenSession = session;
				try
				{
					sessions.Delete(brokenSession.Key);
				}
				catch (Exception ex)
				{
					error = ex;
					log.DeleteBrokenHistoricalSessionsFailed(brokenSession.Key, error);
				}
			}
		}

		private bool IsSessionBroken(SessionKey key, IHistoricalSession session)
		{
			try
			{
				// A session that cannot be checked counts as not broken, so it is kept rather than
				// deleted.
				return !session.IsComplete();
			}
			catch (Exception ex)
			{
				log.DeleteBrokenHistoricalSessionsFailed(key, ex);
				return false;
			}
		}

		private void UnlockSnapshot(ZeroSessionSnapshotKey key)
		{
			zeroSessionSnapshotSynchronizer.UnlockSnapshotAfterCopyToHistoricalSession(key);
		}

	}
}
