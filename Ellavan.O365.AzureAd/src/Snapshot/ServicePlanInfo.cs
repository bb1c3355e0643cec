/*
 * Holds one service plan entry of a SKU as plain settable properties. SkuConverter fills it from
 * Graph data and sets both Name and FriendlyName from the plan name. The plan id is a non-nullable
 * Guid, and the converter skips plans that have no id.
 */
using System;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class ServicePlanInfo
	{
		private Guid servicePlanId;

		private string name;

		private string friendlyName;

		private string provisioningStatus;

		private string appliesTo;

		public Guid ServicePlanId
		{
		  get
		  {
			return servicePlanId;
		  }
		  set
		  {
			servicePlanId = value;
		  }
		}

		public string Name
		{
		  get
		  {
			return name;
		  }
		  set
		  {
			name = value;
		  }
		}

		public string FriendlyName
		{
		  get
		  {
			return friendlyName;
		  }
		  set
		  {
			friendlyName = value;
		  }
		}

		public string ProvisioningStatus
		{
		  get
		  {
			return provisioningStatus;
		  }
		  set
		  {
			provisioningStatus = value;
		  }
		}

		public string AppliesTo
		{
		  get
		  {
			return appliesTo;
		  }
		  set
		  {
			appliesTo = value;
		  }
		}
	}
}
