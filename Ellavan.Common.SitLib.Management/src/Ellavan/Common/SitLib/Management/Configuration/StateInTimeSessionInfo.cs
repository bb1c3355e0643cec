/*
 * Holds one session, its Guid and time, which the updater stores as a node named by the Guid with
 * an ISO 8601 time attribute.
 */
using System;
using System.Text;

namespace Ellavan.Common.SitLib.Management.Configuration
{
	public class StateInTimeSessionInfo
	{
		public Guid Identificator { get; set; }
		public DateTime SessionDateTime { get; set; }

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.AppendFormat("Session Guid: {0}; Date: {1};", this.Identificator, this.SessionDateTime);

			return sb.ToString();
		}
	}
}
