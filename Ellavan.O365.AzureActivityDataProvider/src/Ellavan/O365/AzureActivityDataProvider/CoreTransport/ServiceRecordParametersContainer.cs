/*
 * Carries the parameters of a get-service-records command: scope, monitoring plan, combined
 * cookie, batch size and start time.
 */
using System;
using Ellavan.O365.AzureActivityDataProvider.Teams;

namespace Ellavan.O365.AzureActivityDataProvider.CoreTransport
{
	public class ServiceRecordParametersContainer
	{
		public TeamsCommonCookie Cookie { get; set; }

		public Guid ScopeId { get; set; }

		public int BatchSize { get; set; }

		public Guid MonitoringPlan { get; set; }

		public DateTime From { get; set; }
	}
}
