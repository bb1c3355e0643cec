/*
 * Plain mutable session record with no validation. A new instance has id 0, DateTime.MinValue as
 * its date and ZeroSession false until the properties are set.
 */
using System;

namespace Ellavan.Common.StateInTimeUpload
{
	public class ConfRepSession : IConfRepSession
	{

		private long _sessionId;
		private DateTime _sessionDate;
		private bool _zeroSession;
		public long SessionId
		{
			get
			{
				return this._sessionId;
			}
			set
			{
				this._sessionId = value;
			}
		}

		public DateTime SessionDate
		{
			get
			{
				return this._sessionDate;
			}
			set
			{
				this._sessionDate = value;
			}
		}

		public bool ZeroSession
		{
			get
			{
				return this._zeroSession;
			}
			set
			{
				this._zeroSession = value;
			}
		}
	}
}
