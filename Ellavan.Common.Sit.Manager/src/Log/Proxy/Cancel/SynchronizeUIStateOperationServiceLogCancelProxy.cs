#region Using

using System;

using Ellavan.Common.Sit.OperationService;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.SynchronizeUIStateOperationService;
	/// <summary>
	/// The synchronize UI state operation service log cancel proxy.
	/// </summary>
	internal class SynchronizeUIStateOperationServiceLogCancelProxy
		: OperationServiceCoreLogProxyBase<ILog>, ILog
	{
		public SynchronizeUIStateOperationServiceLogCancelProxy(ILog target)
			: base(target)
		{
		}

		#region Implementation of ILog

		/// <summary>
		/// Checks the remote storage session failed.
		/// </summary>
		/// <param name="dateTime">The date time.</param>
		/// <param name="exception">The exception.</param>
		public void CheckRemoteStorageSessionFailed(DateTime dateTime, Exception exception)
		{
			// A cancelled remote-storage check is rethrown, so UI state synchronization stops.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.CheckRemoteStorageSessionFailed(dateTime, exception);
		}

		#endregion
	}
}
