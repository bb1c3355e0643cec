/*
 * Holds shared string constants for config store node names, node paths and attribute names; the
 * two path values start with a backslash, the others are bare names.
 */
namespace Ellavan.PELVEVO.Helper
{
    public static class ConfigStorePaths
    {
        public const string MspRootName = @"\MSP";
        public const string CustomInstanceIdentifierAttribute = "CustomInstanceIdentificator";

        public const string ServiceAccountsName = "ServiceAccounts";
        public const string ServiceAccountPathAttribute = "Path";
        public const string ServiceAccountUserCountAttribute = "UserCount";

        public const string InstallIdAttribute = "InstallId";
        public const string InstallIdentityRootNodePath = @"\EllavanAuditor\InstallIdentity";
    }
}
