// Added: written from its caller (SubscriptionManager). Starts, lists and stops Office 365
// Management Activity API subscriptions through the authenticated client.
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Ellavan.Common.AzureAd;
using Ellavan.Common.NationalClouds;
using AzureApi.Strings;

namespace Ellavan.Common.AzureApi.ManagementApi
{
    [DataContract]
    public class Subscription
    {
        [DataMember(Name = "contentType")]
        public string ContentType { get; set; }

        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "webhook")]
        public WebhookStatus Webhook { get; set; }
    }

    public partial class SubscriptionContext
    {
        public SubscriptionContext(Subscription subscription)
        {
            Subscription = subscription;
        }

        public Subscription Subscription { get; }
    }

    internal partial class SubscriptionHelper
    {
        private readonly IAuthenticatedClient _connection;
        private readonly bool _usePublisherIdentifier;
        private readonly string _hostUrl;

        public SubscriptionHelper(IAuthenticatedClient connection, bool usePublisherIdentifier, ApiEndpointConfig apiEndpointConfig)
        {
            _connection = connection;
            _usePublisherIdentifier = usePublisherIdentifier;
            var config = DefaultApiEndpointConfigFactory.Validate(apiEndpointConfig);
            _hostUrl = config.ManagementActivityAPIEndpoint.TrimEnd('/') + "/api/v1.0/" + connection.TenantId + "/activity/feed/";
        }

        public SubscriptionContext StartSubscription(SubscriptionType type, string webhookAddress, string authId)
        {
            string body = string.IsNullOrEmpty(webhookAddress)
                ? string.Empty
                : Serialize(new Webhook { Address = webhookAddress, AuthId = authId });
            string url = UriHelper.CreateUri("start", type, _usePublisherIdentifier, _hostUrl);
            using (var response = _connection.Post(url, body))
            {
                return new SubscriptionContext(Read<Subscription>(response.GetResponseStream())) { Helper = this };
            }
        }

        public IEnumerable<SubscriptionContext> EnumSubscriptions()
        {
            string url = _hostUrl + ApiPath.SUBSCRIPTION + "/list";
            if (_usePublisherIdentifier)
                url = UriHelper.AdjustUrlWithPublishedIdentifier(url, "list");
            Subscription[] subscriptions;
            using (var response = _connection.Get(url))
            {
                subscriptions = Read<Subscription[]>(response.GetResponseStream()) ?? new Subscription[0];
            }
            foreach (var subscription in subscriptions)
                yield return new SubscriptionContext(subscription) { Helper = this };
        }

        public void StopSubscription(SubscriptionType type)
        {
            string url = UriHelper.CreateUri("stop", type, _usePublisherIdentifier, _hostUrl);
            using (_connection.Post(url, string.Empty))
            {
            }
        }

        private static string Serialize<T>(T value)
        {
            using (var ms = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(ms, value);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private static T Read<T>(Stream stream)
        {
            return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
        }
    }
}
