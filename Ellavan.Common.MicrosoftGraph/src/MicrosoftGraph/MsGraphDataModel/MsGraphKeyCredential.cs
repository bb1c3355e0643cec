/*
 * Holds one key credential of an application as a data contract. Each property maps to a camelCase
 * member name, and dates and key data stay plain strings that are never parsed here.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph.MsGraphDataModel
{
    /// <summary>
    /// No member sets EmitDefaultValue, so a serializer that honours these attributes still writes
    /// null properties out.
    /// </summary>
    [DataContract]
    public class MsGraphKeyCredential
    {
        [DataMember(Name = "customKeyIdentifier")]
        public string CustomKeyIdentifier { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "endDateTime")]
        public string EndDateTime { get; set; }

        [DataMember(Name = "key")]
        public string Key { get; set; }

        [DataMember(Name = "keyId")]
        public string KeyId { get; set; }

        [DataMember(Name = "startDateTime")]
        public string StartDateTime { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "usage")]
        public string Usage { get; set; }
    }
}
