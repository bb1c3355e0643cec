/*
 * Filter returns false as soon as any one check matches: workload "MicrosoftTeams", record type
 * Unknown, or operation "TeamsSessionStarted". Otherwise it returns true. For example, a Teams
 * event returns false at the first check, whatever its operation.
 */
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.ManagementApi.Filter
{
	internal class MaapiTeamsEventFilter : IAuditLogEventFilter<MaapiTeamsEvent>
	{
		private HashSet<AuditLogRecordType> excludedEvents = new HashSet<AuditLogRecordType> { AuditLogRecordType.Unknown };

		private HashSet<string> includedWorkloads = new HashSet<string> { "MicrosoftTeams" };

		private HashSet<string> excludedOperations = new HashSet<string> { "TeamsSessionStarted" };

		public bool Filter(MaapiTeamsEvent e)
		{
			if (includedWorkloads.Contains(e.Workload))
			{
				return false;
			}
			if (excludedEvents.Contains(e.RecordType))
			{
				return false;
			}
			if (excludedOperations.Contains(e.Operation))
			{
				return false;
			}
			return true;
		}
	}
}
