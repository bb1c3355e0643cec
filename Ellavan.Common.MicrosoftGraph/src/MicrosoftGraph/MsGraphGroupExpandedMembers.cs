// Written from its callers (GraphObjectTypesHelper; 102's expanded-members dump): a group read from
// the delta query with its members expanded, like MsGraphDirectoryRoleExpandedMembers.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi.Common;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphGroupExpandedMembers : MsGraphGroup, IGraphGroupExpandedMembers
    {
        [DataMember(Name = "members@delta")]
        public List<MsGraphExpandedObject> Members { get; set; }
    }
}
