/*
 * Sorts Azure AD events by operation, marking as linked those whose operation is either of two
 * names.
 */
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    public class AdEventMatchingServices
    {
        public static bool IsLinkedEvent(MaapiAzureAdEvent evt)
        {
            // Each comparison uses EqualsOrdinalIgnoreCase, and either match returns true.
            if (evt.Operation.EqualsOrdinalIgnoreCase(Constants.ChangeNoAdrOperationName) ||
                evt.Operation.EqualsOrdinalIgnoreCase(Constants.ChangedEventsTypeClass))
            {
                return true;
            }
            return false;
        }
    }
}
