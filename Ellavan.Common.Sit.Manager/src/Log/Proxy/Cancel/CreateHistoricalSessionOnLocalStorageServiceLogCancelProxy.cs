#region Using

using System;
using System.Collections.Generic;

using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.Session.Zero;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService;
	/// <summary>
	/// The create historical session on local storage service log cancel proxy.
	/// </summary>
	internal class CreateHistoricalSessionOnLocalStorageServiceLogCancelProxy
		: OperationServiceCoreLogProxyBase<ILog>, ILog
	{
		public CreateHistoricalSessionOnLocalStorageServiceLogCancelProxy(ILog target)
			: base(target)
		{
		}

		#region Implementation of ILog

		/// <summary>
		/// Checks the snapshot failed.
		/// </summary>
		/// <param name="zeroSessionSnapshotKey">The zero session snapshot key.</param>
		/// <param name="exception">The exception.</param>
		public void CheckSnapshotFailed(ZeroSessionSnapshotKey zeroSessionSnapshotKey, Exception exception)
		{
			// A cancelled snapshot check is rethrown, so the session creation stops instead of
			// treating the snapshot as failed.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.CheckSnapshotFailed(zeroSessionSnapshotKey, exception);
		}

		/// <summary>
		/// Historicals the session creation has been missed.
		/// </summary>
		/// <param name="zeroSessionSnapshotKeys">The zero session snapshot keys.</param>
		/// <param name="historicalSessionSnapshotKeys">The historical session snapshot keys.</param>
		public void HistoricalSessionCreationHasBeenMissed(IList<ZeroSessionSnapshotKey> zeroSessionSnapshotKeys, IList<HistoricalSessionSnapshotKey> historicalSessionSnapshotKeys)
		{
			// This reports a state, not an exception, so it is always forwarded, with both key
			// lists passed through as they are.
			this.target.HistoricalSessionCreationHasBeenMissed(zeroSessionSnapshotKeys, historicalSessionSnapshotKeys);
		}

		/// <summary>
		/// Deletes the broken historical sessions failed.
		/// </summary>
		/// <param name="sessionKey">The session key.</param>
		/// <param name="exception">The exception.</param>
		public void DeleteBrokenHistoricalSessionsFailed(SessionKey sessionKey, Exception exception)
		{
			// If deleting broken sessions is cancelled, the task stops rather than logging a
			// failed delete for this session.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.DeleteBrokenHistoricalSessionsFailed(sessionKey, exception);
		}

		/// <summary>
		/// Historicals the session no suitable snapshot for item has been found.
		/// </summary>
		/// <param name="itemKey">The item key.</param>
		public void HistoricalSessionNoSuitableSnapshotForItemHasBeenFound(ItemKey itemKey)
		{
			// This is an informational event with no exception, so it is forwarded unchanged.
			this.target.HistoricalSessionNoSuitableSnapshotForItemHasBeenFound(itemKey);
		}

		#endregion
	}
}
