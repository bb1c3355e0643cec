/*
 * A data contract for one app role assignment, mapping Graph JSON property names onto string
 * properties of an MsGraphObject.
 */
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph.MsGraphDataModel
{
    [DataContract]
    public class MsGraphAppRoleAssignment : MsGraphObject
    {
        /// <summary>
        /// The date-time values are kept as raw strings, so deserialization does not parse them.
        /// </summary>
        [DataMember(Name = "createdDateTime")]
        public string CreatedDateTime { get; set; }

        [DataMember(Name = "deletedDateTime")]
        public string DeletedDateTime { get; set; }

        [DataMember(Name = "principalDisplayName")]
        public string PrincipalDisplayName { get; set; }

        [DataMember(Name = "principalId")]
        public string PrincipalId { get; set; }

        [DataMember(Name = "principalType")]
        public string PrincipalType { get; set; }

        [DataMember(Name = "resourceDisplayName")]
        public string ResourceDisplayName { get; set; }

        [DataMember(Name = "resourceId")]
        public string ResourceId { get; set; }

        [DataMember(Name = "appRoleId")]
        public string AppRoleId { get; set; }
    }
}
