/*
 * Turns one SKU text record into a Sku and fills in display names. The parsed SKU's ObjectId is
 * looked up as a license, and each service plan's ServicePlanId is looked up as a service plan,
 * both in the AzureLicenseManager passed to the constructor. Conversion goes one way only:
 * ConvertToString always throws NotSupportedException.
 */
using System;
using System.Diagnostics;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd.Licensing;

namespace Ellavan.O365.AzureAd.Snapshot
{
	internal class SkuObjectTextConverter : IObjectTextConverter<Sku>
	{
		private readonly AzureLicenseManager _AzureLicenseManager;

		public SkuObjectTextConverter(AzureLicenseManager azureLicenseManager)
		{
			_AzureLicenseManager = azureLicenseManager;
		}

		public Sku ConvertFromString(string s)
		{
			Sku result;

			result = SkuConverter.Convert(s);

			AzureLicense azureLicense = _AzureLicenseManager.FindLicense(result.ObjectId);
			// A name that cannot be resolved is not fatal: FriendlyName is left as parsed and only
			// a trace warning is written.
			if (azureLicense != null)
			{
				result.FriendlyName = azureLicense.Name;
			}
			else
			{
				Trace.TraceWarning("{0} SKU product was not resolved to FriendlyName (licenses.json).", result.SkuPartNumber);
			}

			foreach (ServicePlanInfo servicePlan in result.ServicePlans)
			{
				AzureServicePlan azureServicePlan = _AzureLicenseManager.FindServicePlan(servicePlan.ServicePlanId);
				if (azureServicePlan != null)
				{
					servicePlan.FriendlyName = azureServicePlan.Name;
				}
				else
				{
					Trace.TraceWarning("{0} SKU serviceplan was not resolved to FriendlyName (service_plans.json).", servicePlan.ServicePlanId);
				}
			}

			return result;
		}

		public string ConvertToString(Sku skus)
		{
			throw new NotSupportedException();
		}
	}
}
