/*
 * Declares an impersonator that runs an action under another identity, and the interop calls that
 * obtain, duplicate and close Windows access tokens.
 */
using Ellavan.O365.Teams.Common.Logging;
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;


namespace Ellavan.O365.Teams.Common.Utils
{
    public interface IImpersonator : IDisposable
    {
        void Impersonate(Action actionPerformingByImpersonation);
    }
    internal static class NativeMethods
    {
        /// <summary>
        /// Logon type values for LogonUser, matching the Windows LOGON32_* constants.
        /// </summary>
        internal const int LOGON32_LOGON_BATCH = 4;
        internal const int LOGON32_LOGON_NETWORK = 3;
        internal const int LOGON32_LOGON_INTERACTIVE = 2;
        internal const int LOGON32_PROVIDER_DEFAULT = 0;
        internal const int LOGON32_LOGON_NEW_CREDENTIALS = 9;

        public enum ImpersonationLevel
        {
            Anonymous = 0,
            Identification = 1,
            Impersonation = 2,
            Delegation = 3
        }

        /// <summary>
        /// Bound to the LogonUserFix export of CoreInterfaces.dll, not advapi32; SetLastError lets
        /// Marshal.GetLastWin32Error report a failure.
        /// </summary>
        [DllImport("CoreInterfaces.dll", EntryPoint = "LogonUserFix", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogonUser(String username, String domain, String password,
            Int32 logonType, Int32 logonProvider, ref IntPtr accessToken);


        /// <summary>
        /// Takes an ImpersonationLevel value as Int32; the new handle needs CloseHandle like the
        /// original.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool DuplicateToken(IntPtr originalToken, Int32 impersonationLevel, ref IntPtr duplicatedToken);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);
    }
}
