/*
 * Data holder that pairs plan, scope item and product identifiers with two usage frames, one for
 * system information and one for counters. No property validates or converts its value; each just
 * stores and returns its field.
 */
namespace Ellavan.Auditing.Services.UsageStatistics
{
	public class DataCollectorCountersFrame

	{
		public string MonitoringPlanId
		{
			get { return this.monitoringPlanId; }
			set { this.monitoringPlanId = value; }
		}

		public string ScopeItemId
		{
			get { return this.scopeItemId; }
			set { this.scopeItemId = value; }
		}

		public string ProductId
		{
			get { return this.productId; }
			set { this.productId = value; }
		}

		public UsageActivityFrame SystemInformation
		{
			get { return this.systemInformation; }
			set { this.systemInformation = value; }
		}

		private string monitoringPlanId;
		private string scopeItemId;
		private string productId;
		private UsageActivityFrame systemInformation;
		private UsageActivityFrame counters;

		public UsageActivityFrame Counters
		{
			get { return this.counters; }
			set { this.counters = value; }
		}
	}
}
