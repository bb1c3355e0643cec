/*
 * Factory for connections to an on-premises server: each Create builds a LocalPowershellRunspace
 * from the server name and credentials and wraps it in a PowershellConnection.
 */
using System.Collections.Generic;

namespace Ellavan.Common.Powershell.Exchange
{
    public class ExchangeOnPremisesPowershellConnection
    {
        private static IPowershellRunspace BuildOnPremisesPowerShellRunspace(string server, string username, string password, int idleTimeout, IEnumerable<string> commandsToImport)
        {
            // The connection string is formatted from the server name; redirection is disabled and
            // Kerberos authentication is set before the runspace is returned.
            var runspace = new LocalPowershellRunspace(
                string.Format(EllavanLocalization.db(394024092), server),
                EllavanLocalization.db(394024145), username, password, server, idleTimeout, commandsToImport);
            runspace.AllowRedirection = false;
            runspace.AuthenticationMode = AuthenticationMode.Kerberos;

            return runspace;
        }

        public static IPowershellConnection Create(string serverName, string username, string password)
        {
            // Defaults: idle timeout 90000 and null for the commands to import.
            return new PowershellConnection(BuildOnPremisesPowerShellRunspace(serverName, username, password, 90000, null));
        }

        public static IPowershellConnection Create(string serverName, string username, string password, int idleTimeout, IEnumerable<string> commandsToImport)
        {
            return new PowershellConnection(BuildOnPremisesPowerShellRunspace(serverName, username, password, idleTimeout, commandsToImport));
        }
    }
}
