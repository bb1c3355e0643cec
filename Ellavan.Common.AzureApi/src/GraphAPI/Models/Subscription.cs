/*
 * Small contract types: a key/value string pair and a set of three license unit counts.
 */
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    [DataContract]
    public class KeyValue
    {
        [DataMember(IsRequired = false)]
        public string key { get; set; }

        [DataMember(IsRequired = false)]
        public string value { get; set; }
    }

    [DataContract]
    public class LicenseUnitsDetail
    {
        /// <summary>
        /// These counts are non-nullable ints, so an absent key leaves 0 rather than null.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int enabled { get; set; }
        
        [DataMember(IsRequired = false)]
        public int suspended { get; set; }

        [DataMember(IsRequired = false)]
        public int warning { get; set; }
    }
}
