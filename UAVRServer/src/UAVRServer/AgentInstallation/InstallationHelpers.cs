// Missing from the tree: written from their callers (InstallationTask, BaseInstallationTask).
using System;
using System.Management;
using System.Runtime.InteropServices;

namespace UAVRServer.AgentInstallation
{
    /// <summary>The installer properties the server passes to the agent's package.</summary>
    public static class ExternalInstallProperties
    {
        /// <summary>Whether the agent may run on .NET Framework 4.</summary>
        public const string NF4 = "NF4";
    }
}

namespace UAVRServer.AgentInstallation.Helpers
{
    public static class ExceptionHelper
    {
        const int RpcServerUnavailable = unchecked((int)0x800706BA);

        /// <summary>Whether WMI (or its RPC transport) failed.</summary>
        public static bool IsWMIException(Exception e) =>
            e is ManagementException || (e is COMException com && com.ErrorCode == RpcServerUnavailable);
    }
}
