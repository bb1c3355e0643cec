// Written from its caller (MsGraphObjectsApi): one page of a Microsoft Graph list reply, the
// counterpart of ObjectCollection (Azure AD Graph) with Microsoft Graph's member names.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphObjectCollection<T> : IObjectCollection<T>
    {
        [DataMember(Name = "@odata.context", IsRequired = false)]
        public string Metadata { get; set; }

        [DataMember(Name = "value", IsRequired = false)]
        public List<T> Objects { get; set; }

        [DataMember(Name = "@odata.nextLink", IsRequired = false)]
        public string NextLink { get; set; }

        public IEnumerable<object> CastedObjects => Objects?.Select(x => (object)x);
    }
}
