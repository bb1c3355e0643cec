/*
 * Finds the Exchange organization container under the forest configuration partition and remembers
 * its relative name in an instance field. The services container path is msExchangeRoot plus the
 * configurationNamingContext read from the domain's RootDSE, and that container's children are
 * scanned by objectclass. GetExchangeOrganizationName reuses that lookup and strips the CN=
 * prefix.
 */
using System;
using System.DirectoryServices;
using Ellavan.ADA.Common.Configurations;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;


namespace Ellavan.ADA.Common.Configurations
{
    public class Exchange2010Info : Singleton<Exchange2010Info>
    {
        public const string msExchangeRoutingGroupName = "Exchange Routing Group (DWBGZMFD01QNBJR)";
        public const string msExchangeRoot = @"CN=Microsoft Exchange,CN=Services";
        public const string msExchangeAdministrativeGroupName = @"Exchange Administrative Group (FYDIBOHF23SPDLT)";
        private string organizationRDN = string.Empty;

        private Exchange2010Info()
        {
        }

        /// <summary>
        /// Lists the children of the Exchange services container and takes the first one
        /// whose objectclass includes msExchOrganizationContainer, compared case-insensitively.
        /// </summary>
        public string GetExchangeOrganizationRDN(string domainName)
        {
            // Once a non-empty name is stored, every later call returns it whatever domainName is
            // passed. An empty result leaves the field empty, so the next call searches again.
            if (string.IsNullOrEmpty(organizationRDN))
            {
                DirectoryEntry servicesContainer = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(@"LDAP://" + domainName + @"/" + msExchangeRoot + "," +
                                                                                                                                            ADChangeSecure.GetRootDSEPropertyStringValue(domainName, MsdsConstants.configurationNamingContext));
                DirectoryEntry conEntry;
                if (servicesContainer.Children != null)
                {
                    foreach (DirectoryEntry den in servicesContainer.Children)
                    {
                        conEntry = den;
                        if (!conEntry.Properties.Contains("objectclass"))
                            continue;
                        foreach (Object objClass in conEntry.Properties["objectclass"])
                        {
                            if (String.Compare(objClass.ToString(), "msExchOrganizationContainer", true) == 0)
                            {
                                organizationRDN = conEntry.Name.ToString();
                                // This break leaves only the objectclass loop; the scan goes on
                                // through every child, so a later matching child replaces the name
                                // and the last match is the one kept.
                                break;
                            }
                        }
                    }
                }
            }
            return organizationRDN;
        }

        // It's needed for Setting Exchange monitoring manually, because the service gets DOMAIN NAME while managing role
        public string GetExchangeOrganizationName(string domainName)
        {
            // Replace removes every case-sensitive "CN=" occurrence, so "CN=Org1" becomes "Org1".
            return GetExchangeOrganizationRDN(
    domainName).Replace("CN=", string.Empty);
        }
    }
}
