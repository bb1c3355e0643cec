/*
 * Checks remote machines. One method pings a host, and the other asks a WMI class on a remote
 * server whether a framework version is installed. Both are static and keep no state.
 */
namespace UAVR
{
    using System;
    using System.Management;
    using System.Net.NetworkInformation;
    using UAVR.Common.WMI;

    public static class RemoteComputerInspector
    {
        internal static bool CheckOnline(string computerToPing)
        {
            try
            {
                Ping pinger = new Ping();
                PingReply reply = pinger.Send(computerToPing);

                // Only Success counts as online. Timeouts and unreachable replies return false,
                // and any exception, such as one for a null or unresolvable name, is also turned
                // into false.
                return reply.Status == IPStatus.Success;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Try to detect net framework installation via direct root\cimv2 class.
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="password">Password</param>
        /// <param name="serverName">Server Name</param>
        /// <returns>True if installation exists, false if not.</returns>
        public static bool DetectDotNetViaWMI(string account, string password, string serverName)
        {
            // The scope carries the given credentials. Connection or WMI errors from here on are
            // not caught and reach the caller.
            ManagementScope mgmtScope = ManagedScopeFactory.CreateManagementScopeDefault(account, password, serverName);
            ManagementClass wmiClass = new ManagementClass("root\\cimv2:ellavan_security_audit_uavr_agent")
            {
                Scope = mgmtScope
            };

            var inParams = wmiClass.GetMethodParameters("DetectDotNETFramework");
            // The requested version and the one searched for below must stay the same string.
            inParams.SetPropertyValue("FrameworkVersion", "4.7");
            ManagementBaseObject outParams = wmiClass.InvokeMethod("DetectDotNETFramework", inParams, null);
            string[] detectedFrameworks = (string[])outParams.Properties["InstalledFrameworksArray"].Value;

            // A null array means nothing was reported, which is treated as not installed.
            if (detectedFrameworks == null)
                return false;

            // The match is exact and case-sensitive on a whole element, so an entry such as
            // "4.7.2" does not count.
            if (Array.IndexOf(detectedFrameworks, "4.7") != -1)
            {
                return true;
            }

            return false;
        }
    }
}
