/*
 * Finds the forest that holds a given domain. A domain-type directory context from the shared
 * Active Directory connection factory resolves the domain, and the domain's forest name then names
 * a forest-type context; both contexts carry the same authentication info.
 */
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;

namespace Ellavan.Common.ActiveDirectory
{
    public class DefaultForestProvider : IForestProvider
    {
        public override Forest GetForest(string domainName, AuthenticationInfo authenticationInfo)
        {
            Trace.TraceInformation("Get forest for the domain " + domainName);
            var domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(AdConnectionFactoryCreator.Instance
                .ActiveDirectoryConnectionFactory.GetDirectoryContext(DirectoryContextType.Domain, domainName,
                    authenticationInfo));
            Trace.TraceInformation("Returning domain " + domain.Name);
            // The domain is used only to learn this name; Forest.GetForest below is given a
            // separate context of type Forest rather than the domain's context.
            var forestName = domain.Forest.Name;
            var forest = Forest.GetForest(
                AdConnectionFactoryCreator.Instance.ActiveDirectoryConnectionFactory.GetDirectoryContext(
                    DirectoryContextType.Forest,
                    forestName, authenticationInfo));
            Trace.TraceInformation("Retrieving Domain Controllers of the forest " + forest.Name);
            Trace.TraceInformation("Returning forest " + domainName);
            return forest;
        }
    }
}
