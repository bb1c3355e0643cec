// Written from its callers (MsGraphRoleManager, GraphObjectTypesHelper): a directory role template
// as Microsoft Graph lists it.
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphDirectoryRoleTemplate : MsGraphObject, IGraphDirectoryRoleTemplate
    {
        public override string RelativePath => "directoryRoleTemplates";

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }
    }
}
