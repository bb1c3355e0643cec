// Stand-in for System.Management.Automation: there is no PowerShell engine on this machine. Every
// invocation (PowerShell.Invoke, Pipeline.Invoke) runs nothing and reports this error on the error
// stream, as a remote or failing command does, so that the callers' own error paths run.
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    internal static class NoEngine
    {
        internal const string ErrorId = "PowerShellNotAvailable";

        internal static ErrorRecord CreateError(IEnumerable<Command> commands, Runspace runspace)
        {
            var text = string.Join("; ", commands.Select(c => c.CommandText));
            var where = runspace != null && runspace.ConnectionUri != null ? " at " + runspace.ConnectionUri : string.Empty;
            var message = string.Format("PowerShell is not available on this machine{0}; the command '{1}' was not run.", where, text);
            return new ErrorRecord(new RemoteException(message), ErrorId, ErrorCategory.NotInstalled, text);
        }
    }
}
