// Written from its callers (GraphObjectTypesHelper, MsGraphDiffQueryPaginator, TreeCollectorFactory,
// 102's group collectors): a group as Microsoft Graph lists it, with the members of IGraphGroup.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphGroup : MsGraphObject, IGraphGroup
    {
        public override string RelativePath => "groups";

        [DataMember(Name = "mail")]
        public string Mail { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "mailNickname")]
        public string MailNickname { get; set; }

        [DataMember(Name = "visibility")]
        public string Visibility { get; set; }

        [DataMember(Name = "onPremisesLastSyncDateTime")]
        public string LastDirSyncTime { get; set; }

        [DataMember(Name = "onPremisesSecurityIdentifier")]
        public string OnPremisesSecurityIdentifier { get; set; }

        [DataMember(Name = "securityEnabled")]
        public bool? SecurityEnabled { get; set; }

        [DataMember(Name = "onPremisesSyncEnabled")]
        public bool? DirSyncEnabled { get; set; }

        [DataMember(Name = "mailEnabled")]
        public bool? MailEnabled { get; set; }

        [DataMember(Name = "proxyAddresses")]
        public List<string> ProxyAddresses { get; set; }

        [DataMember(Name = "resourceProvisioningOptions")]
        public List<string> ResourceProvisioningOptions { get; set; }
    }
}
