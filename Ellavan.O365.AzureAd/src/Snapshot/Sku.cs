/*
 * Holds one license SKU as plain properties on top of the AzureAdObject base, which supplies
 * ObjectId. SkuConverter creates it, sets ObjectId from skuId and fills the other properties from
 * stored data.
 */
using System.Collections.Generic;
using Ellavan.O365.CloudServices.CloudAzureAD;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class Sku : AzureAdObject
	{
		private string capabilityStatus;

		private int consumedUnits;

		/// <summary>
		/// Stays null when the source data has no prepaid units or they fail to deserialize.
		/// </summary>
		private LicenseUnitsDetail prepaidUnits;

		/// <summary>
		/// Starts as an empty list so the converter can add plans without a null check; the public
		/// property exposes this list without a setter.
		/// </summary>
		private List<ServicePlanInfo> servicePlans = new List<ServicePlanInfo>();

		private string skuPartNumber;

		private string friendlyName;

		private string appliesTo;

		public string CapabilityStatus
		{
		  get
		  {
			return capabilityStatus;
		  }
		  set
		  {
			capabilityStatus = value;
		  }
		}

		public int ConsumedUnits
		{
		  get
		  {
			return consumedUnits;
		  }
		  set
		  {
			consumedUnits = value;
		  }
		}

		public LicenseUnitsDetail PrepaidUnits
		{
		  get
		  {
			return prepaidUnits;
		  }
		  set
		  {
			prepaidUnits = value;
		  }
		}

		public List<ServicePlanInfo> ServicePlans
		{
			get
			{
				return servicePlans;
			}
		}

		/// <summary>
		/// Replaces the list reference, which only code inside the class can do.
		/// </summary>
		private void SetServicePlanInfos(List<ServicePlanInfo> value)
		{
			servicePlans = value;
		}

		public string SkuPartNumber
		{
		  get
		  {
			return skuPartNumber;
		  }
		  set
		  {
			skuPartNumber = value;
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
