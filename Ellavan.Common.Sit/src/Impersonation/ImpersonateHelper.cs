using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Ellavan.Common.Sit.Impersonation
{
    // Lost from the decompiled tree; written from its callers (ImpersonationCache, 143, 171).
    public static class ImpersonateHelper
    {
        /// <summary>
        /// "DOMAIN\user" gives DOMAIN and user; any other form ("user", "user@domain") is kept
        /// whole as the user, with no domain.
        /// </summary>
        public static void SplitDomain(string account, out string domain, out string userName)
        {
            int index = account?.IndexOf('\\') ?? -1;
            if (index < 0)
            {
                domain = null;
                userName = account;
                return;
            }

            domain = account.Substring(0, index);
            userName = account.Substring(index + 1);
        }

        public static ImpersonationToken CreateImpersonationToken(string userName, string domain, string password)
        {
            IntPtr token;
            if (!NativeMethods.LogonUser(userName, domain, password, NativeMethods.LOGON32_LOGON_NEW_CREDENTIALS, NativeMethods.LOGON32_PROVIDER_WINNT50, out token))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            return new ImpersonationToken(token);
        }

        /// <summary>
        /// The duplicate is a separate handle that the caller owns and disposes.
        /// </summary>
        public static ImpersonationToken DuplicateHandle(ImpersonationToken token)
        {
            IntPtr process = NativeMethods.GetCurrentProcess();
            IntPtr duplicate;
            if (!NativeMethods.DuplicateHandle(process, token.TokenHandle, process, out duplicate, 0, false, NativeMethods.DUPLICATE_SAME_ACCESS))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            return new ImpersonationToken(duplicate);
        }
    }

    internal static class NativeMethods
    {
        internal const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        internal const int LOGON32_PROVIDER_WINNT50 = 3;
        internal const uint DUPLICATE_SAME_ACCESS = 2;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool DuplicateHandle(IntPtr hSourceProcessHandle, IntPtr hSourceHandle, IntPtr hTargetProcessHandle, out IntPtr lpTargetHandle, uint dwDesiredAccess, bool bInheritHandle, uint dwOptions);

        [DllImport("kernel32.dll")]
        internal static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);
    }
}
