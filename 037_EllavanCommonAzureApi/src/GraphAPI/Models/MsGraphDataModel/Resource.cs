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
        OrgContacts // https://graph.microsoft.com/v1.0/orgcontacts
    }
}
