/*
 * Maps the JSON error body returned on a failed Graph call: the root carries one required
 * "odata.error" member, while its nested code, localized message, date, request id and item/value
 * list are all optional, so a body missing any of them still deserializes.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    [DataContract]
    internal class GraphApiError
    {
        [DataMember(IsRequired = true, Name = "odata.error")]
        public ErrorStruct error { get; set; }

        [DataContract]
        public class ErrorStruct
        {
            /// <summary>
            /// With no Name given, each JSON key is the property name exactly as written, so these
            /// lowercase names must match the service's keys.
            /// </summary>
            [DataMember(IsRequired = false)]
            public string code { get; set; }

            [DataMember(IsRequired = false)]
            public MessageStruct message { get; set; }

            [DataMember(IsRequired = false)]
            public string date { get; set; }

            [DataMember(IsRequired = false)]
            public string requestId { get; set; }

            [DataMember(IsRequired = false)]
            public System.Collections.Generic.List<ItemValue> values { get; set; }
        }

        [DataContract]
        public class MessageStruct
        {
            [DataMember(IsRequired = false)]
            public string lang { get; set; }

            [DataMember(IsRequired = false)]
            public string value { get; set; }
        }

        [DataContract]
        public class ItemValue
        {
            [DataMember(IsRequired = false)]
            public string item { get; set; }

            [DataMember(IsRequired = false)]
            public string value { get; set; }
        }
    }
}
