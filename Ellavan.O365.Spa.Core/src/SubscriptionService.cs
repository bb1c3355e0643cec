/*
 * Starts and stops an Office 365 subscription through a SubscriptionManager built from the given
 * authenticated client and endpoint configuration.
 */
using System.Text;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;

internal sealed class SubscriptionService : IConfigurationService
{
    private readonly Ellavan.Common.AzureApi.ManagementApi.SubscriptionManager subscriptionManager;

    public SubscriptionService(Ellavan.Common.AzureApi.IAuthenticatedClient client, Ellavan.Common.AzureAd.ApiEndpointConfig endpoint)
    {
        subscriptionManager = new Ellavan.Common.AzureApi.ManagementApi.SubscriptionManager(client, true, endpoint);
    }

    public bool StartSubscription()
    {
        // A null context from registration is reported as false; otherwise success requires the
        // subscription status to equal a string read from ResourceStrings.
        var context = subscriptionManager.Register(Ellavan.Common.AzureApi.ManagementApi.SubscriptionType.Office365);
        if (context == null)
            return false;

        return context.Subscription.Status == ResourceStrings.GetString(977373064);
    }

    public void StopSubscription()
    {
        this.subscriptionManager.Unregister(Ellavan.Common.AzureApi.ManagementApi.SubscriptionType.Office365);
    }
}
