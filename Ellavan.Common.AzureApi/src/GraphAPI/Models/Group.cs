/*
 * Directory group model whose members map to the camelCase JSON keys given in each [DataMember].
 * The nullable bools stay null when a key is absent, which keeps them out of the value map built
 * by the base class.
 */
using System.Collections.Generic;

using System.Runtime.Serialization;
using Ellavan.Common.AzureApi.Common;

namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    [DataContract]
    public class Group : GraphObject, IGraphGroup
    {
        [DataMember(Name = "mail")]
        public string Mail { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "dirSyncEnabled")]
        public bool? DirSyncEnabled { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "lastDirSyncTime")]
        public string LastDirSyncTime { get; set; }

        [DataMember(Name = "mailNickname")]
        public string MailNickname { get; set; }

        [DataMember(Name = "mailEnabled")]
        public bool? MailEnabled { get; set; }

        [DataMember(Name = "onPremisesSecurityIdentifier")]
        public string OnPremisesSecurityIdentifier { get; set; }

        [DataMember(Name = "proxyAddresses")]
        public List<string> ProxyAddresses { get; set; }

        [DataMember(Name = "resourceProvisioningOptions")]
        public List<string> ResourceProvisioningOptions { get; set; }

        [DataMember(Name = "securityEnabled")]
        public bool? SecurityEnabled { get; set; }

        /// <summary>
        /// Without [DataMember], Visibility is not part of the data contract and is not returned by
        /// the base class's reflection helpers.
        /// </summary>
        public string Visibility { get; set; }

        /// <summary>
        /// Fixed path shared by every group, with both a leading and a trailing slash.
        /// </summary>
        public override string RelativePath => "/groups/";
    }
}
