/*
 * Serialization contract for device details, mapping camelCase JSON names to properties.
 * IsCompliant and IsManaged are nullable, so an absent flag reads as null rather than false, while
 * trust type and operating system stay plain strings.
 */
namespace Ellavan.Common.MicrosoftGraph.Models
{
    using System.Runtime.Serialization;
    
    [DataContract]
    public class DeviceDetail
    {
        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "operatingSystem")]
        public string OperatingSystem { get; set; }

        [DataMember(Name = "browser")]
        public string Browser { get; set; }

        [DataMember(Name = "isCompliant")]
        public bool? IsCompliant { get; set; }

        [DataMember(Name = "isManaged")]
        public bool? IsManaged { get; set; }

        [DataMember(Name = "trustType")]
        public string TrustType { get; set; }
    }
}
