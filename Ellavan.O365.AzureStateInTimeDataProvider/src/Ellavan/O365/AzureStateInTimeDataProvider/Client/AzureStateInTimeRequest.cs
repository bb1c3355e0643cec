/*
 * Carries a request's operation, plan, scope, optional session and paging cookie for the client to
 * encode.
 */
using System;

namespace Ellavan.O365.AzureStateInTimeDataProvider.Client
{
	public class AzureStateInTimeRequest
	{
		private Guid session;

		private Guid monitoringPlan;

		private Guid scope;

		private string operation;

		/// <summary>
		/// A null cookie means a first request, which sends the plan and scope instead.
		/// </summary>
		private byte[] cookie;

		public Guid Session
		{
			get
			{
				return session;
			}
			set
			{
				session = value;
			}
		}

		public Guid MonitoringPlan
		{
			get
			{
				return monitoringPlan;
			}
			set
			{
				monitoringPlan = value;
			}
		}

		public Guid Scope
		{
			get
			{
				return scope;
			}
			set
			{
				scope = value;
			}
		}

		public string Operation
		{
			get
			{
				return operation;
			}
			set
			{
				operation = value;
			}
		}

		public byte[] Cookie
		{
			get
			{
				return cookie;
			}
			set
			{
				cookie = value;
			}
		}
	}
}
