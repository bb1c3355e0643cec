/*
 * Contract for opening PowerShell sessions to a server by FQDN with credentials, and for caching,
 * fetching and dropping those sessions keyed by FQDN.
 */
using System.Security;
using Ellavan.ADA.Common.Exchange2010;

namespace Ellavan.ADA.Common.ActiveDirectoryServices
{
    public interface IConnectionCreator
    {
        PowerShellSession CreateConnection(string strFQDN, string user, SecureString userPwd);

        bool TryGetConnectionFromCache(string strFQDN, out PowerShellSession psSession);

        void AddConnectionToCache(string strFQDN, PowerShellSession psSession);

        void RemoveConnectionFromCache(string strFQDN);
    }
}
