/*
 * Holds one verified domain entry as an optional-field data contract, where a missing member
 * leaves the property null.
 */
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    [DataContract]
    public class VerifiedDomain
    {
        [DataMember(IsRequired = false)]
        public string capabilities { get; set; }
        /// <summary>
        /// A property cannot be named default in C#, so isDefault is mapped to the "default" wire
        /// name; the other members use their own lowercase names.
        /// </summary>
        [DataMember(IsRequired = false, Name = "default")]
        public bool? isDefault { get; set; }
        [DataMember(IsRequired = false)]
        public string id { get; set; }
        [DataMember(IsRequired = false)]
        public bool? initial { get; set; }
        [DataMember(IsRequired = false)]
        public string name { get; set; }
        [DataMember(IsRequired = false)]
        public string type { get; set; }
    }
}
