/*
 * Network name helpers: building this machine's lowercased host and domain name, and checking
 * whether a host name resolves to this machine.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Ellavan.Common.Services.Net
{
    public static class NetworkHelper
    {
        public static string ComputerFqdn()
        {
            var properties = IPGlobalProperties.GetIPGlobalProperties();

            var fqdn = properties.HostName.ToLower();
            // The domain is appended only when set, e.g. host "srv" and domain "corp.local" give
            // "srv.corp.local".
            if (!string.IsNullOrEmpty(properties.DomainName))
                fqdn += ("." + properties.DomainName.ToLower());
            return fqdn;
        }

        /// <summary>
        /// "localhost" returns without DNS; any other name costs two DNS lookups, and
        /// Dns.GetHostEntry throws when a name does not resolve.
        /// </summary>
        public static bool IsLocalAdress(string hostName)
        {
            if (string.Equals(hostName, "localhost", StringComparison.OrdinalIgnoreCase))
                return true;

            var hostLocal = Dns.GetHostEntry(Dns.GetHostName());
            var remoteHost = Dns.GetHostEntry(hostName);

            foreach (var ipResolved in remoteHost.AddressList)
            {
                //If address is localhost we don't need to think anymore
                if (IPAddress.IsLoopback(ipResolved))
                    return true;

                // Matches if any resolved address equals any address of this machine's own name.
                if (hostLocal.AddressList.Any(ipHostLocal => ipResolved.Equals(ipHostLocal)))
                    return true;
            }

            return false;
        }
    }
}
