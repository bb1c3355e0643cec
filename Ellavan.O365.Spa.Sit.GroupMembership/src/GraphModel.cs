// Written from their callers in this assembly and in 126: the Microsoft Graph objects the group
// membership lookups read. Their DataMember names are the Graph property names; GraphDirectoryClient
// builds its $select clause from those of SuperPrincipalObject (names starting with '@' left out).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model
{
    /// <summary>Base of the Graph objects: the id, and the collection the type is read from.</summary>
    [DataContract]
    public abstract class SuperGraphObject
    {
        public abstract string RelativePath { get; }

        [DataMember(Name = "id")]
        public string ObjectId { get; protected set; }
    }

    /// <summary>
    /// Any directory principal (user, group, directory role, service principal, device, contact), as
    /// read from directoryObjects or from a group's or role's member list.
    /// </summary>
    [DataContract]
    public class SuperPrincipalObject : SuperGraphObject
    {
        public override string RelativePath => "directoryObjects";

        /// <summary>The Graph type of the object, e.g. "#microsoft.graph.group".</summary>
        [DataMember(Name = "@odata.type")]
        public string MsGraphObjectType { get; protected set; }

        public string ObjectType => MsGraphObjectType;

        public string MsGraphObjectId => ObjectId;

        [DataMember(Name = "displayName")]
        public string DisplayName { get; protected set; }

        [DataMember(Name = "mail")]
        public string Mail { get; protected set; }

        [DataMember(Name = "userPrincipalName")]
        public string LogonName { get; protected set; }

        [DataMember(Name = "userType")]
        public string UserType { get; protected set; }

        [DataMember(Name = "securityEnabled")]
        public bool? SecurityEnabled { get; protected set; }

        [DataMember(Name = "groupTypes")]
        public ICollection<string> GroupTypes { get; protected set; } = new List<string>();

        [DataMember(Name = "roleTemplateId")]
        public string RoleTemplateId { get; protected set; }

        [DataMember(Name = "onPremisesSyncEnabled")]
        public bool? OnPremisesSyncEnabled { get; protected set; }

        [DataMember(Name = "onPremisesDomainName")]
        public string OnPremisesDomainName { get; protected set; }

        [DataMember(Name = "onPremisesUserPrincipalName")]
        public string OnPremisesUserPrincipalName { get; protected set; }

        [DataMember(Name = "onPremisesSecurityIdentifier")]
        public string OnPremisesSecurityIdentifier { get; protected set; }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // A principal other than a group carries no groupTypes.
            if (GroupTypes == null)
                GroupTypes = new List<string>();
        }
    }

    [DataContract]
    public class UserObject : SuperGraphObject
    {
        public override string RelativePath => "users";

        [DataMember(Name = "displayName")]
        public string DisplayName { get; protected set; }

        [DataMember(Name = "mail")]
        public string Mail { get; protected set; }

        [DataMember(Name = "userPrincipalName")]
        public string LogonName { get; protected set; }

        [DataMember(Name = "userType")]
        public string UserType { get; protected set; }
    }

    /// <summary>A site collection found by its address (webUrl, id).</summary>
    [DataContract]
    public class SpoSiteObject : SuperGraphObject
    {
        public override string RelativePath => "sites";

        [DataMember(Name = "webUrl")]
        public string WebUrl { get; protected set; }
    }
}

namespace Ellavan.O365.Spa.Sit.GroupMembership.Graph
{
    /// <summary>The fields of a list item of the site fields list (SiteFieldsRequest); none is read.</summary>
    [DataContract]
    internal sealed class SiteFieldsObject
    {
    }
}
