/*
 * Directory role whose expanded members arrive under the "members@delta" key as
 * MsGraphExpandedObject items, and whose relative path is "directoryRoles".
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.MicrosoftGraph.Models;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphDirectoryRoleExpandedMembers : MsGraphDirectoryRole, IGraphDirectoryRoleExpandedMembers
    {
        private const string RelativeUrl = "directoryRoles";

        public override string RelativePath => RelativeUrl;

        [DataMember(Name = "members@delta")]
        public List<MsGraphExpandedObject> Members { get; set; }
    }
}
