/*
 * Represents a permission grant as a data contract built on MsGraphObject. Each field is an
 * optional string keyed by its camelCase member name.
 */
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph.MsGraphDataModel
{
    /// <summary>
    /// EmitDefaultValue keeps its default here, so null properties are still written when
    /// serialized.
    /// </summary>
    [DataContract]
    public class MsGraphOAuth2PermissionGrant : MsGraphObject
    {
        [DataMember(Name = "clientId", IsRequired = false)]
        public string ClientId { get; set; }

        [DataMember(Name = "consentType", IsRequired = false)]
        public string ConsentType { get; set; }

        [DataMember(Name = "principalId", IsRequired = false)]
        public string PrincipalId { get; set; }

        [DataMember(Name = "resourceId", IsRequired = false)]
        public string ResourceId { get; set; }

        [DataMember(Name = "scope", IsRequired = false)]
        public string Scope { get; set; }
    }
}
