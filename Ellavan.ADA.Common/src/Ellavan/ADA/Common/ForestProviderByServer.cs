/*
 * Finds a forest through a specific domain controller: it asks a cached controller provider for a
 * server in the named domain, then opens the forest from a directory-server context bound to that
 * server, so the forest of another domain can be reached.
 */
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using Ellavan.ADA.Common.Configurations;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;

namespace Ellavan.ADA.Common
{
    public class ForestProviderByServer: IForestProvider
    {
        public override Forest GetForest(string domainName, AuthenticationInfo authenticationInfo)
        {
            Trace.TraceInformation("Get server for domain: " + domainName);
            var dcProviderForeignDomain = new DomainControllersProviderCached(true, true);
            var server = dcProviderForeignDomain.GetDomainController(domainName, authenticationInfo, true);

            var forest = Forest.GetForest(AdConnectionFactoryCreator.Instance.ActiveDirectoryConnectionFactory.GetDirectoryContext(DirectoryContextType.DirectoryServer, server));
            Trace.TraceInformation("Got forest for foreign domain: " + forest.Name);
            Trace.TraceInformation("For domain: " + domainName);
            return forest;
        }
    }
}
