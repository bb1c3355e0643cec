/*
 * Resolves a WMI filter's display name by reading msWMI-Name from the filter's object under
 * CN=SOM,CN=WMIPolicy,CN=System in the domain's default naming context. It falls back to the GUID
 * text when the attribute is missing or any step fails.
 */
namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    using System;
    using System.Diagnostics;

    using Ellavan.ADA.GroupPolicy;

    internal class WmiFilterNameResolver : IWmiFilterNameResolver
    {
        public string DisplayName(string domainName, Guid guid)
        {
            return GetDisplayName(domainName, guid);
        }

        private static string GetDisplayName(string domainName, Guid guid)
        {
            // The GUID string is set first, so every failure path still returns a usable name.
            string name = guid.ToString();
            Common.ActiveDirectoryServices.RootDSE rootDSE = null;
            try
            {
                string message = string.Format("Resolving WMI filter name for {0}.", guid);
                Trace.TraceInformation(message);

                rootDSE = new Common.ActiveDirectoryServices.RootDSE(domainName);

                // The LDAP path combines the domain, the filter GUID and the naming context that
                // RootDSE reads for that domain.
                using (var directoryEntry = Ellavan.Common.ActiveDirectory.AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(string.Format("LDAP://{0}/CN={1},CN=SOM,CN=WMIPolicy,CN=System,{2}", domainName, guid, rootDSE.DefaultNamingContext)))
                {
                    // Loads the entry's properties before the Contains check, so the attribute's
                    // presence is tested on fresh data.
                    directoryEntry.RefreshCache();
                    if (directoryEntry.Properties.Contains("msWMI-Name"))
                    {
                        name = directoryEntry.Properties["msWMI-Name"].Value.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are traced and not rethrown, so callers always get a string back.
                Trace.TraceError(string.Format("Could not resolve WMI filter name for {0}: {1}", guid, e.Message));
            }

            return name;
        }
    }
}
