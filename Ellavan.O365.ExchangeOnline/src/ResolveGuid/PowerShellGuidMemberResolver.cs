/*
 * Base for resolvers that turn a GUID into a name by running one PowerShell command. A subclass
 * builds the command and extracts the name from the first returned object. This class owns the
 * lazily created connection, runs one call at a time and turns failures while executing into
 * false.
 */
namespace Ellavan.O365.ExchangeOnline.ResolveGuid
{
    using System;
    using System.Linq;
    using System.Management.Automation;
    using Ellavan.Common.Powershell;
    using Ellavan.O365.AzureAd.ManagementApi.Converter.ResolveGuid;

    internal abstract class PowerShellGuidMemberResolver : IGuidMemberResolver
    {
        private readonly Lazy<IPowershellConnection> connection;

        internal PowerShellGuidMemberResolver(Lazy<IPowershellConnection> connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Guards the single shared connection, so each resolver instance runs only one command
        /// through it at a time.
        /// </summary>
        private readonly object locker = new object();

        public Boolean TryResolveGuid(Guid guid, out String name)
        {
            lock (this.locker)
            {
                name = null;
                // The Lazy creates the connection on the first call. A connection that is not open
                // yields false without building a command.
                var conn = this.connection.Value;
                if (conn.State != PowershellConnectionState.Open)
                {
                    return false;
                }

                using (var cmd = this.CreateCommand(guid.ToString(), conn))
                {
                    try
                    {
                        // Only the first returned object is read, and a null or empty result
                        // counts as unresolved.
                        var psObj = cmd.Execute()?.FirstOrDefault();
                        if (psObj is null)
                            return false;

                        var resolvedName = this.GetMemberName(psObj);
                        if (resolvedName is null)
                            return false;

                        name = resolvedName;
                        return true;
                    }
                    catch
                    {
                        // Exceptions thrown while executing the command or reading its result are
                        // swallowed and reported as unresolved, with name left null. CreateCommand
                        // runs outside this try, so its exceptions still propagate.
                        return false;
                    }
                }
            }
        }

        protected abstract IPowershellCommand CreateCommand(string guid, IPowershellConnection connection);

        protected abstract String GetMemberName(PSObject psObject);
    }
}
