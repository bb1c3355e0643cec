#region Using

using System;

using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.Session.Zero;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDublicatedSnapshotsFromZeroSessionOperationService;
	/// <summary>
	/// The remove dublicated snapshots from zero session operation service log cancel proxy.
	/// </summary>
	internal class RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogCancelProxy
		: OperationServiceCoreLogProxyBase<ILog>, ILog
	{
		public RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogCancelProxy(ILog target)
			: base(target)
		{
		}

		#region Implementation of ILog

		/// <summary>
		/// Removes the duplicated snapshot failed.
		/// </summary>
		/// <param name="zeroSessionSnapshotKey">The zero session snapshot key.</param>
		/// <param name="exception">The exception.</param>
		public void RemoveDuplicatedSnapshotFailed(ZeroSessionSnapshotKey zeroSessionSnapshotKey, Exception exception)
		{
			// A cancelled removal of a duplicate is rethrown, so the remaining duplicates are not
			// processed in this run.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.RemoveDuplicatedSnapshotFailed(zeroSessionSnapshotKey, exception);
		}

		#endregion
	}
}
