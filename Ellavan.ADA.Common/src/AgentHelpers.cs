// Agent service helpers of Ellavan.ADA.Common missing from the tree, written from their callers
// (ServiceHelper, AgentRemover, MainInterface).
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace Ellavan.ADA.Common.AgentsHelper
{
    /// <summary>Removes and looks up a service on a server through the Service Control Manager ("sc").</summary>
    public static class ServiceInstallation
    {
        /// <summary>Deletes the service on the server; throws when sc reports a failure.</summary>
        public static void Execute(string serverName, string serviceName)
        {
            ProcessStartInfo start = new ProcessStartInfo("sc.exe", string.Format("\\\\{0} delete \"{1}\"", serverName, serviceName))
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(string.Format("Service {0} on {1} was not removed (sc exit code {2}).", serviceName, serverName, process.ExitCode));
            }
        }

        public static bool IsServiceInstalled(string serverName, string serviceName)
        {
            return ServiceController.GetServices(serverName).Any(s => string.Equals(s.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// The agent service on a server as the MSI installer sees it (AgentRemover): a ServiceHelper for the
    /// agent's instance. The installer's package, user and password are not used to remove it.
    /// </summary>
    public class InstallAgentHelper : ServiceHelper
    {
        public InstallAgentHelper(string serverName, string serviceInstanceName, string packagePath, string userName, string password)
            : base(serverName, serviceInstanceName)
        {
        }
    }
}

namespace Ellavan.ADA.Common.Audit
{
    /// <summary>
    /// The filter of domain controllers by the agent ini settings (MainInterface). No agent ini is read here:
    /// it gives no filter, and FilterProcessor keeps every controller.
    /// </summary>
    public static class AgentIniFilterFactory
    {
        public static IFilter<string> GetFilter()
        {
            return null;
        }
    }
}
