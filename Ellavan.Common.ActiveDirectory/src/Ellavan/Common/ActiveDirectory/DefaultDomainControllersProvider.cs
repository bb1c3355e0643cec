using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;

namespace Ellavan.Common.ActiveDirectory
{
    /// <summary>
    /// Each lookup uses the current Active Directory connection factory from the singleton, so a
    /// change made by the Initialize methods affects later lookups.
    /// </summary>
    public class DefaultDomainControllersProvider : IDomainControllersProvider
    {
        /// <summary>
        /// Get specific domain controller.
        /// </summary>
        /// <param name="domainName">Domain name to get domain controller for.</param>
        /// <param name="authInfo">Used for getting controller.</param>
        /// <param name="forceRediscovery">Specify to discover domain controller again.</param>
        /// <returns>
        /// The name of the found domain controller.
        /// </returns>
        public override string GetDomainController(string domainName, AuthenticationInfo authInfo, bool forceRediscovery = false)
        {
            Trace.TraceInformation("Try get domain controller for domain " + domainName);
            var context = AdConnectionFactoryCreator.Instance.ActiveDirectoryConnectionFactory.GetDirectoryContext(DirectoryContextType.Domain, domainName, authInfo);
            // Zero means no locator options, so a cached domain controller may be returned unless
            // rediscovery is requested.
            var dc = DomainController.FindOne(context, forceRediscovery
                ? LocatorOptions.ForceRediscovery
                : 0);
            Trace.TraceInformation("Returning domain controller " + dc.Name);
            return dc.Name;
        }

        /// <summary>
        /// Gets all domain controllers for current domain.
        /// </summary>
        /// <param name="domainName">Domain name to get domain controllers for.</param>
        /// <param name="authInfo">Used for getting controller.</param>
        /// <returns>
        /// A domain controllers list
        /// </returns>
        public override IReadOnlyCollection<string> GetDomainControllers(string domainName, AuthenticationInfo authInfo)
        {
            Trace.TraceInformation("Try get domain controllers for domain " + domainName);
            // Every controller the locator finds in the domain is listed. An empty result gives an
            // empty list, not null.
            DomainControllerCollection dcCollection = DomainController.FindAll(AdConnectionFactoryCreator.Instance.ActiveDirectoryConnectionFactory.GetDirectoryContext(DirectoryContextType.Domain, domainName, authInfo));
            List<string> listOfDCNames = new List<string>();
            foreach (DomainController dc in dcCollection)
            {
                Trace.TraceInformation("Returning domain controller " + dc.Name);
                listOfDCNames.Add(dc.Name);
            }
            // Returned as a read-only collection interface, but the underlying object is a mutable
            // List.
            return listOfDCNames;
        }
    }
}
