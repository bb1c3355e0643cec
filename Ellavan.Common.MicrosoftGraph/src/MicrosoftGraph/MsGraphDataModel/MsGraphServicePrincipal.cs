/*
 * Holds the service principal fields exchanged with Graph and supplies "servicePrincipals" as its
 * relative path. Nearly every member has EmitDefaultValue set to false, so unset values are left
 * out of request bodies. AppId is the exception and is written even when it is null.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;

namespace Ellavan.Common.MicrosoftGraph.MsGraphDataModel
{
    [DataContract]
    public class MsGraphServicePrincipal : MsGraphObject, IServicePrincipal
    {
        private const string RelativeUrl = "servicePrincipals";

        public override string RelativePath => RelativeUrl;

        /// <summary>
        /// Nullable, so only null is left out; an explicit false is still sent.
        /// </summary>
        [DataMember(Name = "accountEnabled", IsRequired = false, EmitDefaultValue = false)]
        public bool? AccountEnabled { get; set; }

        /// <summary>
        /// EmitDefaultValue keeps its default of true here, so a null AppId is serialized as null
        /// rather than omitted.
        /// </summary>
        [DataMember(Name = "appId", IsRequired = false)]
        public string AppId { get; set; }

        [DataMember(Name = "appRoles", IsRequired = false, EmitDefaultValue = false)]
        public List<MsGraphAppRole> AppRoles { get; set; }

        [DataMember(Name = "displayName", IsRequired = false, EmitDefaultValue = false)]
        public string DisplayName { get; set; }

        [DataMember(Name = "homepage", IsRequired = false, EmitDefaultValue = false)]
        public string Homepage { get; set; }

        [DataMember(Name = "oauth2PermissionScopes", IsRequired = false, EmitDefaultValue = false)]
        public List<MsGraphOAuth2Permission> Oauth2PermissionScopes { get; set; }

        [DataMember(Name = "servicePrincipalNames", IsRequired = false, EmitDefaultValue = false)]
        public List<string> ServicePrincipalNames { get; set; }

        [DataMember(Name = "servicePrincipalType", IsRequired = false, EmitDefaultValue = false)]
        public string ServicePrincipalType { get; set; }

        [DataMember(Name = "tags", IsRequired = false, EmitDefaultValue = false)]
        public List<string> Tags { get; set; }
    }
}
