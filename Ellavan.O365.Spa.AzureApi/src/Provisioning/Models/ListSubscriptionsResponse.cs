/*
 * Service response whose ReturnValue holds the subscriptions array, filled by data contract
 * deserialization. It stays null when the member is absent.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.AzureApi.Provisioning.Models
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.Online.Administration.WebService")]
    public class ListSubscriptionsResponse : Response
    {
        private Subscription[] returnValue;

        [DataMember()]
        public Subscription[] ReturnValue { get { return returnValue; } protected set { returnValue = value; } }
    }
}
