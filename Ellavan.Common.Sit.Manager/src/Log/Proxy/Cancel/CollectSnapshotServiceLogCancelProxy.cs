#region Using

using System;

using Ellavan.Common.Sit.OperationService;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
    using static Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService;
	/// <summary>
	/// The collect snapshot service log cancel proxy.
	/// </summary>
	internal class CollectSnapshotServiceLogCancelProxy
		: OperationServiceCoreLogProxyBase<ILog>, ILog
	{
		public CollectSnapshotServiceLogCancelProxy(ILog target)
			: base(target)
		{
		}

		#region Implementation of ILog

		/// <summary>
		/// Sets the last collection started date time failed.
		/// </summary>
		/// <param name="exception">The exception.</param>
		public void SetLastCollectionStartedDateTimeFailed(Exception exception)
		{
			// A cancellation while saving the start time is rethrown, so collection does not start.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.SetLastCollectionStartedDateTimeFailed(exception);
		}

		/// <summary>
		/// Collects the error has occured.
		/// </summary>
		/// <param name="message">The message.</param>
		public void CollectErrorHasOccured(string message)
		{
			// Messages carry no exception, so there is no cancellation to detect and the call is
			// simply passed on.
			this.target.CollectErrorHasOccured(message);
		}

		/// <summary>
		/// Collects the warning has occured.
		/// </summary>
		/// <param name="message">The message.</param>
		public void CollectWarningHasOccured(string message)
		{
			// Warnings are passed on in the same way as errors.
			this.target.CollectWarningHasOccured(message);
		}

		#endregion
	}
}
