using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.ADA.Common.Exchange2010;

namespace Ellavan.ADA.Common.Configurations
{
    /// <summary>
    /// Opens remote PowerShell sessions to Exchange servers for the admin audit log (AALConnectionManager,
    /// EcrPowerShell) and keeps one per server, by FQDN ignoring case. A session is a runspace on the server's
    /// Exchange endpoint (http://server/PowerShell/) and a pipeline on it.
    /// </summary>
    public class AALValidPowerShellSessionCreator : IConnectionCreator
    {
        // Singleton<T> creates its one instance through a non-public parameterless constructor.
        private AALValidPowerShellSessionCreator() { }

        private const string ExchangeShellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
        private readonly Dictionary<string, PowerShellSession> cache = new Dictionary<string, PowerShellSession>(StringComparer.OrdinalIgnoreCase);

        public PowerShellSession CreateConnection(string strFQDN, string user, SecureString userPwd)
        {
            PSCredential credential = string.IsNullOrEmpty(user) || userPwd == null ? null : new PSCredential(user, userPwd);
            WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("http://" + strFQDN + "/PowerShell/"), ExchangeShellUri, credential)
            {
                AuthenticationMechanism = AuthenticationMechanism.Kerberos
            };
            Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
            runspace.Open();
            return new PowerShellSession
            {
                ServerFQDN = strFQDN,
                SessionRunspace = runspace,
                SessionPipeline = runspace.CreatePipeline()
            };
        }

        public bool TryGetConnectionFromCache(string strFQDN, out PowerShellSession psSession)
        {
            lock (cache)
            {
                return cache.TryGetValue(strFQDN, out psSession);
            }
        }

        public void AddConnectionToCache(string strFQDN, PowerShellSession psSession)
        {
            lock (cache)
            {
                cache[strFQDN] = psSession;
            }
        }

        /// <summary>Drops the server's session and closes its runspace.</summary>
        public void RemoveConnectionFromCache(string strFQDN)
        {
            PowerShellSession session;
            lock (cache)
            {
                if (!cache.TryGetValue(strFQDN, out session))
                    return;
                cache.Remove(strFQDN);
            }
            if (session != null && session.SessionRunspace != null)
                session.SessionRunspace.Dispose();
        }

        /// <summary>Closes every cached session (the collectors call it once their scope item is done).</summary>
        public void ReleaseAllConnections()
        {
            List<string> servers;
            lock (cache)
            {
                servers = new List<string>(cache.Keys);
            }
            foreach (string server in servers)
                RemoveConnectionFromCache(server);
        }
    }
}
