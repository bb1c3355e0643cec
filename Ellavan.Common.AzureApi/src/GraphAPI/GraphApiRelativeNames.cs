/*
 * Holds the relative path names for directory object collections, plus the addPassword and
 * removePassword action names, spelled with the exact case they are sent in.
 */
namespace Ellavan.Common.AzureApi.GraphApi
{
    public class GraphAPIRelativeNames
    {
        // AzureAd relative names
        public const string Applications = "applications";
        public const string AddPassword = "addPassword";
        public const string RemovePassword = "removePassword";
        public const string ServicePrincipals = "servicePrincipals";
        public const string Groups = "groups";
        public const string Devices = "devices";
        public const string Users = "users";
        public const string Contacts = "contacts";
        public const string DirectoryRoles = "directoryRoles";
        /// <summary>
        /// The value is directoryRoleTemplates; the constant name adds an extra s.
        /// </summary>
        public const string DirectoryRolesTemplates = "directoryRoleTemplates";
        public const string OAuth2PermissionGrants = "oauth2PermissionGrants";
        /// <summary>
        /// The names cross over: AppRoleAssignments holds appRoleAssignedTo, while RoleAssignments
        /// holds appRoleAssignments.
        /// </summary>
        public const string AppRoleAssignments = "appRoleAssignedTo";
        public const string RoleAssignments = "appRoleAssignments";
        public const string TenantDetails = "tenantDetails";
        public const string SubscribedSkus = "subscribedSkus";
        public const string Organization = "organization";
        public const string DirectoryObjects = "directoryObjects";
        public const string MailFolders = "mailFolders";
    }
}
