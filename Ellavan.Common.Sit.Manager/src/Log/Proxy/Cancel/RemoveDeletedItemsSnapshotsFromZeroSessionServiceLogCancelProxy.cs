#region Using

using System;

using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.Session.Zero;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDeletedItemsSnapshotsFromZeroSessionService;
	/// <summary>
	/// The remove deleted items snapshots from zero session service log cancel proxy.
	/// </summary>
	internal class RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogCancelProxy
		: OperationServiceCoreLogProxyBase<ILog>, ILog
	{
		public RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogCancelProxy(ILog target)
			: base(target)
		{
		}

		#region Implementation of ILog

		/// <summary>
		/// Removes the deleted item snapshot failed.
		/// </summary>
		/// <param name="zeroSessionSnapshotKey">The zero session snapshot key.</param>
		/// <param name="exception">The exception.</param>
		public void RemoveDeletedItemSnapshotFailed(ZeroSessionSnapshotKey zeroSessionSnapshotKey, Exception exception)
		{
			// A cancelled removal of a deleted item's snapshot stops the clean-up instead of
			// moving on to the next snapshot.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.RemoveDeletedItemSnapshotFailed(zeroSessionSnapshotKey, exception);
		}

		#endregion
	}
}
