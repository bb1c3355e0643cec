/*
 * Immutable holder for a zero session's time, its last completed time and its upload status. The
 * constructor sets the values once, and read-only properties expose them.
 */
using System;

namespace Ellavan.Common.Sit.UI.SessionsState
{
	public class ZeroSessionUploadState
	{
		private readonly DateTime     sessionDateTime;
		private readonly DateTime     lastCompletedDateTime;
		private readonly SessionState uploadStatus;

		/// <summary>
		/// No validation is done; DateTime.MinValue and any SessionState are kept as given.
		/// </summary>
		public ZeroSessionUploadState(DateTime sessionDateTime, DateTime lastCompletedDateTime, SessionState uploadStatus)
		{
			this.sessionDateTime       = sessionDateTime;
			this.lastCompletedDateTime = lastCompletedDateTime;
			this.uploadStatus          = uploadStatus;
		}

		public DateTime SessionDateTime
		{
			get { return this.sessionDateTime; }
		}

		public DateTime LastCompletedDateTime
		{
			get { return this.lastCompletedDateTime; }
		}

		public SessionState UploadStatus
		{
			get { return this.uploadStatus; }
		}
	}
}
