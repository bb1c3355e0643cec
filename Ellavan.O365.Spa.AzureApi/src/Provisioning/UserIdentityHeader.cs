// Written from its caller (HeaderInjector): the identity header of every provisioning call and the
// API version the client names in its ClientVersionHeader.
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.AzureApi.Provisioning
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.Online.Administration.WebService")]
    internal class UserIdentityHeader : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public string BearerToken { get; set; }
    }

    internal static class ServiceAPIVersion
    {
        public const string CURRENT = "1.0";
    }
}
