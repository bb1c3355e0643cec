/*
 * Writes delivery settings to the trace log at information level. One overload records the SMTP
 * server, port and sender, followed by the product, provider, managed object and subscription file
 * path. The other records a product code with the resolved report server URL.
 */
using System.Diagnostics;

using EllaVan.SubscriptionHelper;

namespace EllaVan.SQLReportViewer.Subscription
{
	public static class SubscriptionDeliveryTracer
	{
		public static void TraceParameters(SMTPSettings smtpSettings, SubscriptionDeliveryParameters deliveryParameters)
		{
			Trace.TraceInformation(StringDecoder.LookupString(-310034424), new object[]
			{
				smtpSettings.Server, 
				smtpSettings.Port, 
				smtpSettings.SenderAddress
			});
			Trace.TraceInformation(StringDecoder.LookupString(-310034359), new object[]
			{
				deliveryParameters.ProductDisplayName, 
				deliveryParameters.ProviderName, 
				deliveryParameters.ManagedObjectName, 
				deliveryParameters.SubscriptionFilePath
			});
		}

		/// <summary>
		/// The controller passes ProviderName as productCode here.
		/// </summary>
		public static void TraceParameters(string productCode, string reportServerUrl)
		{
			Trace.TraceInformation(StringDecoder.LookupString(-310034217), new object[]
			{
				productCode, 
				reportServerUrl
			});
		}
	}
}
