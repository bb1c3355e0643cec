/*
 * Serializable holder for an admin audit log position: the event date, identity and time written.
 * Values are stored as given.
 */
using System;

namespace Ellavan.ADA.Common.Settings
{
	[Serializable]
	public class AdminAuditLogCollectionSettings
	{
		private DateTime eventDate;
		public DateTime EventDate
		{
			get { return this.eventDate; }
			set { this.eventDate = value; }
		}

		private string identity;
		public string Identity
		{
			get { return this.identity; }
			set { this.identity = value; }
		}

		private DateTime timeWritten;
		public DateTime TimeWritten
		{
			get { return this.timeWritten; }
			set { this.timeWritten = value; }
		}
	}
}
