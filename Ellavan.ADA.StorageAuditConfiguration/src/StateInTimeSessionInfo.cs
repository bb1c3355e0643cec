/*
 * A session is a GUID plus a date-time. ToString gives a single line, which the container's
 * ToString prints once per session.
 */
using System;
using System.Text;

namespace Ellavan.ADA.StorageAuditConfiguration
{
	public class StateInTimeSessionInfo
	{
		private Guid identificator;
		private DateTime sessionDateTime;

		public Guid Identificator { get => identificator; set => identificator = value; }
		public DateTime SessionDateTime { get => sessionDateTime; set => sessionDateTime = value; }

		public override string ToString()
		{
			var result = new StringBuilder();
			return result.AppendFormat("Identificator:{0}; DateTime:{1}", Identificator, SessionDateTime).ToString();
		}
	}
}
