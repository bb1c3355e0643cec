/*
 * Uploads every snapshot the item collector has available into the zero session and removes each
 * one from the collector once its copy is done. OperationCore gets the zero session once and walks
 * the available snapshots, handing each to UploadSnapshotToZeroSession. That method takes a
 * creation lock on a new zero-session snapshot key for the duration of the copy. Failures are
 * logged per snapshot and rethrown together after the loop.
 */
using System;
using System.Collections.Generic;

using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Collect;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.OperationService.Exceptions;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Sessions.Session;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;
using Ellavan.Common.Sit.Time;

namespace Ellavan.Common.Sit.Manager.OperationService.Item
{
	public class UploadSnapshotToZeroSessionsService: OperationServiceCore
	{
		public interface ILog: OperationServiceCore.ILog
		{
			// Events

			void UploadSnapshotToZeroSessionFailed(DateTime snapshotKey, Exception ex);
		}

		// Constructors

		public UploadSnapshotToZeroSessionsService(
			ItemKey itemKey,
			IProvider<IZeroSession> zeroSessionProvider,
			IItemSnapshotCollector itemSnapshotCollector,
			ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer,
			ILog log,
			OperationKey key,
			IStorage<Attempt> currentAttemptStorage,
			IDateTime dateTime = null)
			:base(log, key, currentAttemptStorage)
		{
			if ( log == null )
				throw new ArgumentNullException(nameof(log));

			_itemKey	=	itemKey	?? throw new ArgumentNullException(nameof(itemKey));
			_zeroSessionProvider	=	zeroSessionProvider ?? throw new ArgumentNullException(nameof(zeroSessionProvider));
			_itemSnapshotCollector	=	itemSnapshotCollector ?? throw new ArgumentNullException(nameof(itemSnapshotCollector));
			_zeroSessionSnapshotsSynchronizer	= zeroSessionSnapshotsSynchronizer ?? throw new ArgumentNullException(nameof(zeroSessionSnapshotsSynchronizer));
			_log	= log;

			_dateTime	= dateTime ?? SystemDateTime.Instance;
		}

		// OperationServiceCore members {

		protected override void OperationCore(ICancellationToken cancellationToken)
		{
			// Collects each snapshot's failure so that one failing snapshot does not stop the
			// remaining ones from being uploaded.
			var formatExceptions = new List<Exception>();

			var zeroSessions = _zeroSessionProvider.Get();

			var snapshotsInfo = _itemSnapshotCollector.GetAvailableSnapshot();

			// The enumeration is tied to the cancellation token, so cancellation is checked as the
			// loop moves between snapshots.
			foreach ( var snapshotInfo in snapshotsInfo.ToCancellableEnumerable(cancellationToken) )
			{
				try
				{
					UploadSnapshotToZeroSession(zeroSessions, snapshotInfo.Key, snapshotInfo.Value, cancellationToken);
				}
				catch ( Exception ex )
				{
					_log.UploadSnapshotToZeroSessionFailed(snapshotInfo.Key, ex);
					formatExceptions.Add(ex);
				}
			}
			// One or more failures become a single InternallyHandledOperationException that
			// carries every collected exception; each was already logged inside the loop.
			if ( !formatExceptions.IsEmpty() )
				throw new InternallyHandledOperationException(formatExceptions);
		}

		#region Implementation

		private void UploadSnapshotToZeroSession(IZeroSession zeroSession, DateTime snapshotKey, ISnapshotHolder itemSnapshot,
			ICancellationToken cancelationToken)
		{
			// The new entry's key is built from the item key and the current UTC time, not from
			// snapshotKey.
			var zeroSessionSnapshotKey = ZeroSessionSnapshotKey.Create(_itemKey, _dateTime.UtcNow);

			// Lets the finally block release the lock only when it was actually taken.
			var lockSnapshotForCreating = false;
			try
			{
				var lockSucceded = _zeroSessionSnapshotsSynchronizer.TryLockSnapshotForCreating(zeroSessionSnapshotKey);
				// If the lock is refused, nothing is copied or removed and no error is raised, so
				// the snapshot stays in the collector for a later run.
				if ( lockSucceded )
				{
					lockSnapshotForCreating = true;
					itemSnapshot.CopyTo(zeroSession.Create(zeroSessionSnapshotKey), cancelationToken);
					// Runs only after CopyTo returns; if the copy throws, the snapshot is kept and
					// the exception reaches OperationCore's catch.
					_itemSnapshotCollector.RemoveSnapshot(snapshotKey);
				}
			}
			finally
			{
				if ( lockSnapshotForCreating )
					_zeroSessionSnapshotsSynchronizer.UnlockSnapshotAfterCreating(zeroSessionSnapshotKey);
			}
		}

		#endregion

		// } OperationServiceCore members

		// Fields

		private readonly ILog _log;

		private readonly ItemKey _itemKey;
		private readonly IDateTime _dateTime;
		private readonly IProvider<IZeroSession> _zeroSessionProvider;
		private readonly IItemSnapshotCollector _itemSnapshotCollector;
		private readonly ZeroSessionSnapshotsSynchronizer _zeroSessionSnapshotsSynchronizer;
	}
}
