/*
 * Data contracts for webhook settings, with member names fixed by DataMember; WebhookStatus adds a
 * status value to the same three webhook members.
 */
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureApi.ManagementApi
{
    [DataContract]
    public class Webhook
    {
        public Webhook()
        {
            // Expiration starts as an empty string rather than null, so a new instance serializes
            // it with a value.
            Expiration = string.Empty;
        }

        [DataMember(Name = "address")]
        public string Address { get; set; }

        [DataMember(Name = "authId")]
        public string AuthId { get; set; }

        [DataMember(Name = "expiration")]
        public string Expiration { get; set; }
    }

    [DataContract]
    public class WebhookStatus : Webhook
    {
        [DataMember(Name = "status")]
        public string Status { get; set; }
    }
}
