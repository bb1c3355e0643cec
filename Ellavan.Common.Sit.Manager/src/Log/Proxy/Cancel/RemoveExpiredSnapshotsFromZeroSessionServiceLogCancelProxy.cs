#region Using

using System;

using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.Session.Zero;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveExpiredSnapshotsFromZeroSessionService;
	/// <summary>
	/// The remove expired snapshots from zero session service log cancel proxy.
	/// </summary>
	internal class RemoveExpiredSnapshotsFromZeroSessionServiceLogCancelProxy
		: OperationServiceCoreLogProxyBase<ILog>, ILog
	{
		public RemoveExpiredSnapshotsFromZeroSessionServiceLogCancelProxy(ILog target)
			: base(target)
		{
		}

		#region Implementation of ILog

		/// <summary>
		/// Removes the expired zero session snapshot failed.
		/// </summary>
		/// <param name="zeroSessionSnapshotKey">The zero session snapshot key.</param>
		/// <param name="exception">The exception.</param>
		public void RemoveExpiredZeroSessionSnapshotFailed(ZeroSessionSnapshotKey zeroSessionSnapshotKey, Exception exception)
		{
			// A cancelled removal of an expired snapshot stops the task instead of being logged as
			// a failure.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.RemoveExpiredZeroSessionSnapshotFailed(zeroSessionSnapshotKey, exception);
		}

		#endregion
	}
}
