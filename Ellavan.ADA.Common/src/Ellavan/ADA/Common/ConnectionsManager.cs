/*
 * Opens LDAP connections for a domain and, when its name differs, for the DNS name of its forest
 * root domain, through one ConnectionSingleton owned by this instance; Dispose closes them.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.ActiveDirectory;

namespace Ellavan.ADA.Common
{
    public class ConnectionsManager : IDisposable
    {
        private ConnectionSingleton connsector;

        public ConnectionsManager()
        {
            this.connsector = new ConnectionSingleton();
        }

        public void OpenConnections(String domainName)
        {
            try
            {
                // Any exception, including one from this first open, is traced and swallowed, so
                // the root domain lookup is skipped on failure and the caller is not told.
                this.connsector.OpenConnection(domainName);

                RootDSE rootDSE = new RootDSE(domainName);
                string domainFQDN = DistinguishedName.GetDomainFqdnName(rootDSE.RootDomainNamingContext);
                string domainDNS = Singleton<DomainConfiguration>.Instance.GetDomainDNS(domainFQDN);

                // Avoids a second open call when the root domain is the requested domain itself,
                // whatever its letter case.
                if (!domainDNS.Equals(domainName, StringComparison.OrdinalIgnoreCase))
                {
                    this.connsector.OpenConnection(domainDNS);
                }
            }
            catch (Exception exceptionOpenConnection)
            {
                Trace.TraceError(String.Format(ResourceStrings.GetString(-1403031761), exceptionOpenConnection.Message));
            }
        }

        public void Dispose()
        {
            connsector.CloseExistingConnections();
        }
    }
}
