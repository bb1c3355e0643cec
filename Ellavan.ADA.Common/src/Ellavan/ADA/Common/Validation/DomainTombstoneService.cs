using System;
using System.DirectoryServices;
using Ellavan.Common.Services.Security;
using AccountInfo = Ellavan.AuditCoreHelpers.ConfigurationDataModel.AccountInfo;

namespace Ellavan.ADA.Common.Validation
{
    /// <summary>
    /// Reads and sets the forest's tombstone lifetime (TombstoneLifetimeValidator): the tombstoneLifetime
    /// attribute, in days, of the Directory Service object in the configuration partition; -1 when it is not set.
    /// </summary>
    public static class DomainTombstoneService
    {
        public static int GetDomainTombstoneLifetimeValue(string domainName, AccountInfo accountInfo)
        {
            using (DirectoryEntry directoryService = OpenDirectoryService(domainName, accountInfo))
            {
                object value = directoryService.Properties["tombstoneLifetime"].Value;
                return value == null ? -1 : Convert.ToInt32(value);
            }
        }

        public static void SetDomainTombstoneLifetimeValue(string domainName, AccountInfo accountInfo, int days)
        {
            using (DirectoryEntry directoryService = OpenDirectoryService(domainName, accountInfo))
            {
                directoryService.Properties["tombstoneLifetime"].Value = days;
                directoryService.CommitChanges();
            }
        }

        private static DirectoryEntry OpenDirectoryService(string domainName, AccountInfo accountInfo)
        {
            string configurationDn;
            using (DirectoryEntry rootDse = Open("LDAP://" + domainName + "/RootDSE", accountInfo))
            {
                configurationDn = (string)rootDse.Properties["configurationNamingContext"].Value;
            }
            return Open("LDAP://" + domainName + "/CN=Directory Service,CN=Windows NT,CN=Services," + configurationDn, accountInfo);
        }

        private static DirectoryEntry Open(string path, AccountInfo accountInfo)
        {
            if (accountInfo == null || string.IsNullOrEmpty(accountInfo.UserName))
                return new DirectoryEntry(path);
            string password = accountInfo.Password == null ? null : SecureStringServices.SecureStringToString(accountInfo.Password);
            return new DirectoryEntry(path, accountInfo.UserName, password);
        }
    }
}
