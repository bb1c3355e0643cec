/*
 * Cuts an event's ObjectId down to what follows "/tenants/<OrganizationName>/", matched without
 * regard to case.
 */
using System;

namespace Ellavan.O365.AzureAd.ManagementApi.Exchange
{
	internal static class ExchangeAuditLogEventProcessor
	{
		internal static void Process(MaapiExchangeEvent e)
		{
			// Because the test is greater than zero, an id that starts with "/tenants/" is left
			// unchanged. For example, "x/tenants/Org/Mailbox1" with organization "Org" becomes
			// "Mailbox1".
			if (e.ObjectId.IndexOf("/tenants/", StringComparison.OrdinalIgnoreCase) > 0)
			{
				string text = "/tenants/" + e.OrganizationName + "/";
				int tenantPrefixIndex = e.ObjectId.IndexOf(text, StringComparison.OrdinalIgnoreCase);
				if (tenantPrefixIndex >= 0)
				{
					e.ObjectId = e.ObjectId.Substring(tenantPrefixIndex + text.Length);
				}
			}
		}
	}
}
