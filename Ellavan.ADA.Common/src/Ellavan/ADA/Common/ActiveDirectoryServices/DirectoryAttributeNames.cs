// Written from their callers (LdapChangeElemBuilder, LDAPMaster, the domain and Exchange
// configuration readers): directory attribute names (LDAP display names) the LDAP searches load.
namespace Ellavan.ADA.Common.ActiveDirectoryServices
{
    public static class WellKnownAttributes
    {
        public const string ObjectGuid = "objectGUID";
        public const string LastLogonTimestamp = "lastLogonTimestamp";
    }
}

namespace Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations
{
    public static class AttributeNames
    {
        public const string AdspathAttribute = "ADsPath";
        public const string ConfigurationNamingContextAttribute = "configurationNamingContext";
    }
}

namespace Ellavan.ADA.Common.Configurations
{
    public static class MsdsConstants
    {
        public const string configurationNamingContext = "configurationNamingContext";
        public const string msDSBehaviorVersion = "msDS-Behavior-Version";
    }
}
