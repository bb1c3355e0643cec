// Part of UAVR.Common, missing from the tree and written from its caller (175
// RemoteComputerInspector).
using System.Management;

namespace UAVR.Common.WMI
{
    public static class ManagedScopeFactory
    {
        /// <summary>The root\cimv2 scope of a computer, connected as the account (the process's own when no account is given).</summary>
        public static ManagementScope CreateManagementScopeDefault(string account, string password, string serverName)
        {
            var options = new ConnectionOptions { Impersonation = ImpersonationLevel.Impersonate, EnablePrivileges = true };
            if (!string.IsNullOrEmpty(account))
            {
                options.Username = account;
                options.Password = password;
            }
            return new ManagementScope($@"\\{serverName}\root\cimv2", options);
        }
    }
}
