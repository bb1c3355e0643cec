/*
 * Builds a Sku from a stored string, which is first parsed into a property dictionary. Without a
 * usable skuId no Sku is created and null is returned. Every other field falls back to a default
 * when missing. The prepaid units and service plans are JSON properties deserialized into Graph
 * types and copied into the snapshot types.
 */
using System;
using System.Collections.Generic;
using Ellavan.AzureAd.Snapshot;
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.O365.AzureAd.Snapshot
{
	class SkuConverter
	{
		public static Sku Convert(string rawData)
		{
			var valueDictionary = StorageStringConvertor.ConvertFromStorageString(rawData);
			if (!PropertyConverter.TryGetId(valueDictionary, rawData, "skuId", out var objectId))
				return null;

			var result = new Sku { ObjectId = objectId };

			var valueConverter = new PropertyConverter(valueDictionary, objectId);

			// A missing capability status defaults to "Enabled", and missing consumed units
			// default to 0.
			result.CapabilityStatus = valueConverter.GetValue("capabilityStatus", "Enabled", true);
			result.ConsumedUnits = valueConverter.GetIntValue("consumedUnits", 0, true, true);

			valueConverter.SafePropAction("prepaidUnits", prepaidUnits =>
			{
				var msGraphLicenseUnitsDetail = PropertyConverter.DeserializeJsonProp<MsGraphLicenseUnitsDetail>(prepaidUnits);
				if (msGraphLicenseUnitsDetail == null)
					return;

				// Null counts become 0; Enabled=10, Suspended=null, Warning=2 gives 10, 0, 2.
				var auditLicenseUnitsDetail = new LicenseUnitsDetail()
				{
					Enabled = msGraphLicenseUnitsDetail.Enabled ?? 0,
					Suspended = msGraphLicenseUnitsDetail.Suspended ?? 0,
					Warning = msGraphLicenseUnitsDetail.Warning ?? 0
				};

				result.PrepaidUnits = auditLicenseUnitsDetail;
			});

			valueConverter.SafePropAction("servicePlans", graphServicePlansProp =>
			{
				var msGraphServicePlanInfos = PropertyConverter.DeserializeJsonProp<List<MsGraphServicePlanInfo>>(graphServicePlansProp);
				foreach (var graphServicePlan in msGraphServicePlanInfos)
				{
					// Plans without an id are skipped, so the list can be shorter than the source
					// array.
					if (!graphServicePlan.ServicePlanId.HasValue)
						continue;

					var servicePlanInfo = new ServicePlanInfo
					{
						ServicePlanId = graphServicePlan.ServicePlanId.Value,
						Name = graphServicePlan.ServicePlanName,
						FriendlyName = graphServicePlan.ServicePlanName,
						ProvisioningStatus = graphServicePlan.ProvisioningStatus,
						AppliesTo = graphServicePlan.AppliesTo
					};

					result.ServicePlans.Add(servicePlanInfo);
				}
			});

			result.SkuPartNumber = valueConverter.GetValue("skuPartNumber", string.Empty, true);
			// The friendly name is the part number itself, or an empty string when that is
			// missing.
			result.FriendlyName = result.SkuPartNumber;
			result.AppliesTo = valueConverter.GetValue("appliesTo", string.Empty, true);

			return result;
		}
	}
}
