// The lost half of ExchangeSystemChangesFilter: trims the change's logon section once when
// attributes set by the system were dropped.
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.Lists
{
    partial class ExchangeSystemChangesFilter
    {
        private static void RemoveFirstItemFromLogonSection(AzureAdChange change)
        {
            if (change.LogonInfo.Properties.Count > 0)
            {
                change.LogonInfo.Properties.RemoveAt(0);
            }
        }
    }
}
