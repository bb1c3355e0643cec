// Written from their callers (SitAdditionalPropertiesCreator, the snapshot and report converters,
// which import "global::Constants"): the names of the directory properties and object classes they
// read from snapshots. Each property constant is the property's name as stored.
namespace Constants
{
    public static class UserAttributes
    {
        public const string AdmCntMembershipCn = "AdmCntMembershipCn";
        public const string PasswordCannotChanged = "PasswordCannotChanged";
        public const string distinguishedName = "distinguishedName";
        public const string guid = "guid";
        public const string lastLogon = "lastLogon";
        public const string lockoutTime = "lockoutTime";
        public const string manager = "manager";
        public const string managerdn = "managerdn";
        public const string managerguid = "managerguid";
        public const string ntSecurityDescriptor = "ntSecurityDescriptor";
        public const string ntSecurityDescriptorSddl = "ntSecurityDescriptorSddl";
        public const string pwdLastSet = "pwdLastSet";
        public const string userAccountControl = "userAccountControl";
    }

    public static class OrganizationalUnitAttributes
    {
        public const string DistinguishedName = "distinguishedName";
    }

    /// <summary>Directory object classes (LDAP display names).</summary>
    public static class AdObjectType
    {
        public const string User = "user";
        public const string OrganizationalUnit = "organizationalUnit";
    }
}
