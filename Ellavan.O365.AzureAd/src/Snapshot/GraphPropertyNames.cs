// Lost from the tree; written from the snapshot converters (UserConverter, GroupConverter, DirectoryRole(Template)Converter, GroupTypeProvider, JsonMembershipParser): the Microsoft Graph property names and values of users, groups and directory roles (its published schema).
namespace Ellavan.O365.AzureAd.Snapshot
{
    internal static class MsGraphProperty
    {
        internal const string AccountEnabled = "accountEnabled";
        internal const string AssignedLicenses = "assignedLicenses";
        internal const string AssignedPlans = "assignedPlans";
        internal const string BusinessPhones = "businessPhones";
        internal const string City = "city";
        internal const string Country = "country";
        internal const string CreatedDateTime = "createdDateTime";
        internal const string Department = "department";
        internal const string DisplayName = "displayName";
        internal const string FirstName = "givenName";
        internal const string Identities = "identities";
        internal const string JobTitle = "jobTitle";
        internal const string LastName = "surname";
        internal const string LastPasswordChangeDateTime = "lastPasswordChangeDateTime";
        internal const string Mail = "mail";
        internal const string Manager = "manager";
        internal const string MobilePhone = "mobilePhone";
        internal const string Office = "officeLocation";
        internal const string OnPremisesLastSyncDateTime = "onPremisesLastSyncDateTime";
        internal const string OnPremisesSyncEnabled = "onPremisesSyncEnabled";
        internal const string PasswordPolicies = "passwordPolicies";
        internal const string PasswordProfile = "passwordProfile";
        internal const string ShowInAddressList = "showInAddressList";
        internal const string UserPrincipalName = "userPrincipalName";
        internal const string UserType = "userType";
    }
    internal static class GraphConstants
    {
        internal const string CreatedDateTimeFieldName = "createdDateTime";
        internal const string DescriptionFieldName = "description";
        internal const string DisplayNameFieldName = "displayName";
        internal const string GroupTypesFieldName = "groupTypes";
        internal const string MailEnabledFieldName = "mailEnabled";
        internal const string MailFieldName = "mail";
        internal const string MembersFieldName = "members";
        internal const string SecurityEnabledFieldName = "securityEnabled";
    }
    internal static class MsGraphAttributes
    {
        internal const string Description = "description";
        internal const string DisplayName = "displayName";
        internal const string Members = "members";
        internal const string RoleTemplateId = "roleTemplateId";
    }
    internal static class GroupTypes
    {
        internal const string Unified = "Unified";
        internal const string DynamicMembership = "DynamicMembership";
    }
    internal static class JsonPropertyName
    {
        internal const string Id = "id";
        internal const string ODataType = "@odata.type";
    }
}
