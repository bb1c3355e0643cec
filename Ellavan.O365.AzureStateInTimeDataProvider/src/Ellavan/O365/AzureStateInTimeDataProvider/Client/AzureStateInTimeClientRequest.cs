/*
 * Builds the three request shapes used with the client, each from the plan and scope given once to
 * the constructor.
 */
using System;

namespace Ellavan.O365.AzureStateInTimeDataProvider.Client
{
	public class AzureStateInTimeClientRequest
	{
		private readonly Guid monitoringPlan;

		private readonly Guid scope;

		public AzureStateInTimeClientRequest(Guid monitoringPlan, Guid scope)
		{
			this.monitoringPlan = monitoringPlan;
			this.scope = scope;
		}

		public AzureStateInTimeRequest CreateSessionRequest()
		{
			return new AzureStateInTimeRequest
			{
				Operation = AttributeNames.Lookup2(470877426),
				MonitoringPlan = monitoringPlan,
				Scope = scope
			};
		}

		public DirectoryObjectRequest CreateTeamsRequest(DateTime session)
		{
			return new DirectoryObjectRequest
			{
				Operation = AttributeNames.Lookup2(470877420),
				MonitoringPlan = monitoringPlan,
				Scope = scope,
				SessionTimestamp = session
			};
		}

		/// <summary>
		/// A continuation sends only the session and cookie; SendRequest ignores the plan and scope
		/// whenever a cookie is set.
		/// </summary>
		public DirectoryObjectRequest CreateTeamsRequest(Guid sessionId, byte[] cookie)
		{
			return new DirectoryObjectRequest
			{
				Operation = AttributeNames.Lookup2(470877420),
				Cookie = cookie,
				Session = sessionId
			};
		}
	}
}
