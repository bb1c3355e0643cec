/*
 * Deletes zero-session snapshots whose age has reached a configured lifetime. OperationCore reads
 * the session and the lifetime from their providers and checks for cancellation. It then takes one
 * UTC time from the injected clock, which defaults to the system clock. Every key whose age from
 * CollectTime is at least the lifetime is removed. The expiry test does not look at whether a
 * snapshot is fully written. Each removal uses the synchronizer's lock-delete-unlock pattern, and
 * failures are logged per snapshot.
 */
using System;
using System.Linq;

using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Sessions.Catalog;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.Time;

namespace Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession
{
	public class RemoveExpiredSnapshotsFromZeroSessionService
		: OperationServiceCore
	{
		public RemoveExpiredSnapshotsFromZeroSessionService
		(
			IProvider<IZeroSession> zeroSessionProvider,
			IProvider<TimeSpan> zeroSessionSnapshotLifetimeProvider,
			ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer,
			ILog log,
			OperationKey key,
			IStorage<Attempt> currentAttemptStorage,
			IDateTime dateTime = null
		)
			: base(log, key, currentAttemptStorage)
		{
			if (log == null)
				throw new ArgumentNullException("log");
			if (zeroSessionProvider == null)
				throw new ArgumentNullException("zeroSessionProvider");
			if (zeroSessionSnapshotsSynchronizer == null)
				throw new ArgumentNullException("zeroSessionSnapshotsSynchronizer");
			if (zeroSessionSnapshotLifetimeProvider == null)
				throw new ArgumentNullException("zeroSessionSnapshotLifetimeProvider");

			this.log = log;
			this.zeroSessionProvider = zeroSessionProvider;
			this.zeroSessionSnapshotLifetimeProvider = zeroSessionSnapshotLifetimeProvider;
			this.zeroSessionSnapshotsSynchronizer = zeroSessionSnapshotsSynchronizer;
			// A null clock falls back to SystemDateTime.Instance; passing another IDateTime fixes
			// what "now" is.
			this.dateTime = dateTime ?? SystemDateTime.Instance;
		}

		protected override void OperationCore(ICancellationToken cancellationToken)
		{
			IZeroSession zeroSession = zeroSessionProvider.Get();
			TimeSpan zeroSessionSnapshotLifetime = zeroSessionSnapshotLifetimeProvider.Get();

			cancellationToken.ThrowIfCancellationRequested();
			// Taken once, so every key is measured against the same instant.
			DateTime utcNow = dateTime.UtcNow;

			// The comparison is inclusive: with a 10-minute lifetime, a snapshot collected exactly
			// 10 minutes before utcNow is removed. The filtered keys are wrapped with the
			// cancellation token before enumeration.
			foreach (ZeroSessionSnapshotKey zeroSnapshotKey in zeroSession.Items.Keys.Where(o => utcNow - o.CollectTime >= zeroSessionSnapshotLifetime).ToCancellableEnumerable(cancellationToken))
			{
				try
				{
					TryRemoveSnapshot(zeroSession, zeroSnapshotKey);
				}
				catch (Exception ex)
				{
					log.RemoveExpiredZeroSessionSnapshotFailed(zeroSnapshotKey, ex);
				}
			}
		}

		private void TryRemoveSnapshot(IZeroSession zeroSession, ZeroSessionSnapshotKey zeroSnapshotKey)
		{
			// If TryLockSnapshotForRemoving throws, locked stays false, so no unlock is attempted
			// for a lock that was never taken.
			bool locked = false;
			try
			{
				locked = zeroSessionSnapshotsSynchronizer.TryLockSnapshotForRemoving(zeroSnapshotKey);
				if (locked)
					zeroSession.Delete(zeroSnapshotKey);
			}
			finally
			{
				if (locked)
					zeroSessionSnapshotsSynchronizer.UnlockSnapshotAfterRemoving(zeroSnapshotKey);
			}
		}

		private readonly ILog log;
		private readonly IDateTime dateTime;
		private readonly IProvider<IZeroSession> zeroSessionProvider;
		private readonly IProvider<TimeSpan> zeroSessionSnapshotLifetimeProvider;
		private readonly ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer;

		public interface ILog : OperationServiceCore.ILog
		{
			void RemoveExpiredZeroSessionSnapshotFailed(ZeroSessionSnapshotKey zeroSessionSnapshotKey, Exception ex);
		}
	}
}
