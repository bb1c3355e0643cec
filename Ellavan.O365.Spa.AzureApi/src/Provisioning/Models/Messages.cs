// Written from their callers (IProvisioningWebService, ListSubscriptionsResponse, 126 SpoLicenseCounter):
// the request and reply envelopes of the provisioning service and the subscription it lists, with the
// members the callers read; members the service sends beyond these are kept by IExtensibleDataObject.
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.AzureApi.Provisioning.Models
{
    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    [KnownType(typeof(ListSubscriptionsResponse))]
    public class Response : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    public class Request : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministration)]
    public class Subscription : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public ServiceStatus[] ServiceStatus { get; set; }

        [DataMember]
        public SubscriptionStatus Status { get; set; }

        [DataMember]
        public int TotalLicenses { get; set; }
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministration)]
    public class ServiceStatus : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public ServicePlan ServicePlan { get; set; }
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministration)]
    public class ServicePlan : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public string ServiceType { get; set; }

        [DataMember]
        public SkuTargetClass TargetClass { get; set; }
    }
}
