/*
 * Holds a read-only list of subscription contents, set once in the constructor. No setter exists,
 * and whatever collection the caller passes, including null, is stored unchecked.
 */
using Ellavan.Common.AzureApi.ManagementApi;
using System.Collections.ObjectModel;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    /// <summary>
    ///     https://msdn.microsoft.com/en-us/office-365/office-365-management-activity-api-reference#list-current-subscriptions
    /// </summary>
    public class SubscriptionResponse
    {
        public SubscriptionResponse(ReadOnlyCollection<SubscriptionContent> content)
        {
            _Content = content;
        }

        public ReadOnlyCollection<SubscriptionContent> Content { get => _Content; }

        private ReadOnlyCollection<SubscriptionContent> _Content;
    }
}
