/*
 * Holds one session's GUID and date as stored in a session node, with a one-line text form used in
 * container traces.
 */
using System;
using System.Text;

namespace Ellavan.O365.AzureAd.StateInTime
{
	internal class StateInTimeSessionInfo
	{
		private Guid ctxIdentificator;

		private DateTime ctxSessionDateTime;

		public Guid Identificator
		{
			get
			{
				return ctxIdentificator;
			}
			set
			{
				ctxIdentificator = value;
			}
		}

		public DateTime SessionDateTime
		{
			get
			{
				return ctxSessionDateTime;
			}
			set
			{
				ctxSessionDateTime = value;
			}
		}

		public override string ToString()
		{
			// Formats with the current culture, for example "Session Identificator: <guid>,
			// Session Date: <date>".
			return new StringBuilder().AppendFormat("Session Identificator: {0}, Session Date: {1}", Identificator, SessionDateTime).ToString();
		}
	}
}
