// Written from its caller (AzureThrottlingHandler): the error body of an Azure AD Graph reply,
// {"odata.error":{"code":..,"message":{"value":..},"values":[{"item":..,"value":..}]}}.
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.AzureApi.GraphApi.Models
{
    [DataContract]
    public class GraphApiError
    {
        [DataMember(Name = "odata.error", IsRequired = true)]
        public ErrorStruct error { get; set; }

        [DataContract]
        public class ErrorStruct
        {
            [DataMember(IsRequired = false)]
            public string code { get; set; }

            [DataMember(IsRequired = false)]
            public MessageValue message { get; set; }

            [DataMember(IsRequired = false)]
            public List<ItemValue> values { get; set; }
        }

        [DataContract]
        public class MessageValue
        {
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
