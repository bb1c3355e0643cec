#region Using

using System;

using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.Session.Historical;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService;
	/// <summary>
	/// The remove expired historical sessions service log cancel proxy.
	/// </summary>
	internal class RemoveExpiredHistoricalSessionsServiceLogCancelProxy
		: OperationServiceCoreLogProxyBase<ILog>, ILog
	{
		public RemoveExpiredHistoricalSessionsServiceLogCancelProxy(ILog target)
			: base(target)
		{
		}

		#region Implementation of ILog

		/// <summary>
		/// Removes the expired historical session failed.
		/// </summary>
		/// <param name="sessionKey">The session key.</param>
		/// <param name="exception">The exception.</param>
		public void RemoveExpiredHistoricalSessionFailed(SessionKey sessionKey, Exception exception)
		{
			// Cancellation ends the expiry pass instead of logging this session as failed.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.RemoveExpiredHistoricalSessionFailed(sessionKey, exception);
		}

		/// <summary>
		/// Removes the expired historical session succeeded.
		/// </summary>
		/// <param name="sessionKey">The session key.</param>
		public void RemoveExpiredHistoricalSessionSucceeded(SessionKey sessionKey)
		{
			// This is a success event, so it is always forwarded.
			this.target.RemoveExpiredHistoricalSessionSucceeded(sessionKey);
		}

		/// <summary>
		/// Traces the calculation of expired historical session.
		/// </summary>
		/// <param name="sessionKey">The session key.</param>
		/// <param name="startSnapshotExists">if set to <c>true</c> [start snapshot exists].</param>
		/// <param name="startTimeOffset">The start time offset.</param>
		/// <param name="endTimeOffset">The end time offset.</param>
		public void TraceCalculationOfExpiredHistoricalSession(SessionKey sessionKey, bool startSnapshotExists, int startTimeOffset, int endTimeOffset)
		{
			// This trace is passed on with all four values unchanged, and nothing here checks the
			// offsets.
			this.target.TraceCalculationOfExpiredHistoricalSession(sessionKey, startSnapshotExists, startTimeOffset, endTimeOffset);
		}

		#endregion
	}
}
