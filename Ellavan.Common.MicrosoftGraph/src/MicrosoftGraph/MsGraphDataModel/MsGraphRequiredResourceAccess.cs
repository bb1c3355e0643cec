/*
 * Names a resource application and the permissions requested on it; with EmitDefaultValue false, a
 * null field is not written at all.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph.MsGraphDataModel
{
    [DataContract]
    public class MsGraphRequiredResourceAccess
    {
        [DataMember(Name = "resourceAppId", IsRequired = false, EmitDefaultValue = false)]
        public string ResourceAppId { get; set; }

        [DataMember(Name = "resourceAccess", IsRequired = false, EmitDefaultValue = false)]
        public List<MsGraphResourceAccess> ResourceAccess { get; set; }
    }
}
