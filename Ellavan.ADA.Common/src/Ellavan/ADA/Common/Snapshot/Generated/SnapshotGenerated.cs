// Ellavan.ADA.Common.Snapshot.Generated is missing from the tree; written from its callers (008's
// AicSnaphotMemberReader), only the names they use. Object classes are their LDAP names, as
// TypeManager.GetObjectType gives them; the property names are the lower-case LDAP names that the
// snapshot keys use, and names that are not directory attributes hold their own name as text.
namespace Ellavan.ADA.Common.Snapshot.Generated
{
    public static class ObjectClass
    {
        public const string FOREIGNSECURITYPRINCIPAL = "foreignSecurityPrincipal";
        public const string GROUP = "group";
        public const string PERSON = "person";
        public const string COMPUTER = "computer";
        public const string USER = "user";
    }

    public static class SchemaPropertyAttributes
    {
        public const string OBJECT_GUID = "objectguid";
        public const string OBJECT_SID = "objectsid";
        public const string NAME = "name";
        public const string MEMBER = "member";
        public const string SAM_ACCOUNT_NAME = "samaccountname";
        public const string FOREIGN_MEMBER = "FOREIGN_MEMBER";
        public const string ORIGINALSAMACCOUNT_NAME = "ORIGINALSAMACCOUNT_NAME";
        public const string MEMBER_DISPLAY_NAME = "MEMBER_DISPLAY_NAME";
        public const string SAM_USER_ACCOUNT_CONTROL = "SAM_USER_ACCOUNT_CONTROL";
        public const string BINARY_SID = "BINARY_SID";
    }
}
