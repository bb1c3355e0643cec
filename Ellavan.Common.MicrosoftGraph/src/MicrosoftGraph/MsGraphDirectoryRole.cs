// Written from its callers (MsGraphRoleManager, MsGraphObjectsHelper, GraphObjectTypesHelper,
// MsGraphDirectoryRoleExpandedMembers): a directory role as Microsoft Graph lists it.
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphDirectoryRole : MsGraphObject, IGraphDirectoryRole
    {
        public override string RelativePath => "directoryRoles";

        [DataMember(Name = "description")]
        public string description { get; set; }

        [DataMember(Name = "displayName")]
        public string displayName { get; set; }

        [DataMember(Name = "roleTemplateId")]
        public string roleTemplateId { get; set; }
    }
}
