namespace Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel
{
    /// <summary>
    /// Microsoft Graph resources the collector can read; each comment names the address it maps to.
    /// </summary>
    public enum Resource
    { 
        DirectoryObjects, //https://graph.microsoft.com/v1.0/directoryObjects
        User, //https://graph.microsoft.com/v1.0/users
        Group, // https://graph.microsoft.com/v1.0/groups
        GroupWithMembership, // https://graph.microsoft.com/v1.0/groups?$expand=members   
        Membership, // https://graph.microsoft.com/v1.0/groups/{group-id}/members 
        OrgContacts, // https://graph.microsoft.com/v1.0/orgcontacts

        // Added: the names the diff-query callers (049 GraphObjectsApiFactory,
        // MsGraphDiffQueryPaginator; 102) read the resources under. Unknown keeps the legacy
        // paginator; the member kinds are read through the directoryObjects delta query.
        Users = User,
        Groups = Group,
        Contacts = OrgContacts,
        Unknown,
        DirectoryRoles,
        OrganizationInfo,
        GroupMembers,
        GroupMembersLegacy,
        DirectoryRoleMembers,

        // Added: the kinds 102's diff query keeps a delta link for (DeltaLinkStorageFactory): the
        // groups of the users (users/groups split mode), the members of the groups, and the
        // applications.
        UserMembership,
        GroupMembership,
        Applications,

        // Added: the names 102's DiffQueryPageProcessor picks the dump sub-folder by (aliases of
        // the members above; aad is the directoryObjects delta query).
        Undefined = Unknown,
        aad = DirectoryObjects,
        users = User,
        groups = Group,
        organization = OrganizationInfo,
        directoryroles = DirectoryRoles,

        // Added: the kind 101's TeamsDiffWorkflowFactory keeps the Teams delta link for (new value).
        Teams = 15
    }
}
