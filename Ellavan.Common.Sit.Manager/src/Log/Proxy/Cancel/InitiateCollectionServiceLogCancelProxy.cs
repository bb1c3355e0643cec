#region Using

using System;

using Ellavan.Common.Sit.OperationService;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService;
	/// <summary>
	/// The initiate collection service log cancel proxy.
	/// </summary>
	internal class InitiateCollectionServiceLogCancelProxy
		: OperationServiceCoreLogProxyBase<ILog>, ILog
	{
		public InitiateCollectionServiceLogCancelProxy(ILog target)
			: base(target)
		{
		}

		#region Implementation of ILog

		/// <summary>
		/// Gets the current initiate date time failed.
		/// </summary>
		/// <param name="exception">The exception.</param>
		public void GetCurrentInitiateDateTimeFailed(Exception exception)
		{
			// A cancellation while reading the initiate time is rethrown, so collection is not
			// started from a missing value.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.GetCurrentInitiateDateTimeFailed(exception);
		}

		/// <summary>
		/// Sets the current initiate date time failed.
		/// </summary>
		/// <param name="exception">The exception.</param>
		public void SetCurrentInitiateDateTimeFailed(Exception exception)
		{
			// The same check when saving the initiate time: cancellation stops the task instead of
			// being logged.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.SetCurrentInitiateDateTimeFailed(exception);
		}

		#endregion
	}
}
