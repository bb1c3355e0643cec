// Written from its caller (GraphObjectTypesHelper): a device as Microsoft Graph lists it, with the
// members of IGraphDevice.
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphDevice : MsGraphObject, IGraphDevice
    {
        public override string RelativePath => "devices";

        [DataMember(Name = "accountEnabled")]
        public bool? AccountEnabled { get; set; }

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "deviceMetadata")]
        public string DeviceMetadata { get; set; }

        [DataMember(Name = "deviceVersion")]
        public int? DeviceVersion { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "isCompliant")]
        public bool? IsCompliant { get; set; }

        [DataMember(Name = "isManaged")]
        public bool? IsManaged { get; set; }

        [DataMember(Name = "manufacturer")]
        public string Manufacturer { get; set; }

        [DataMember(Name = "model")]
        public string Model { get; set; }

        [DataMember(Name = "operatingSystem")]
        public string OperatingSystem { get; set; }

        [DataMember(Name = "operatingSystemVersion")]
        public string OperatingSystemVersion { get; set; }

        [DataMember(Name = "profileType")]
        public string ProfileType { get; set; }

        [DataMember(Name = "trustType")]
        public string TrustType { get; set; }
    }
}
