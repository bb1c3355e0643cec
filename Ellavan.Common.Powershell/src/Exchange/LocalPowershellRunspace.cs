/*
 * Runspace whose constructors only forward their arguments to PowershellRunspace; it adds no
 * behaviour of its own.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;

namespace Ellavan.Common.Powershell.Exchange
{
    internal partial class LocalPowershellRunspace : PowershellRunspace
    {
        /// <summary>
        /// The credential is built lazily, so CreateCredential runs each time the base calls the
        /// delegate. idleTimeout is passed as the base's pageSize argument.
        /// </summary>
        public LocalPowershellRunspace(string uri, string helpUri, string username, string password, string server, int idleTimeout, IEnumerable<string> commandsToImport)
            : this(uri, helpUri, () => PowershellHelper.CreateCredential(username, password), server, idleTimeout, commandsToImport)
        {
        }

        public LocalPowershellRunspace(string uri, string helpUri, Func<PSCredential> getCredential, string server, int idleTimeout, IEnumerable<string> commandsToImport)
            : base(uri, helpUri, getCredential, server, idleTimeout, commandsToImport)
        {
        }
    }
}
