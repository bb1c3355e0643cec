// Part of Ellavan.UAVR.Common, missing from the tree and written from its callers (175): running
// code as another Windows account (LogonUser). Off Windows there is no LogonUser: an impersonator
// then leaves the process's own identity in place.
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;

namespace Ellavan.UAVR.Common.Impersonation
{
    /// <summary>The LogonUser logon types that callers use.</summary>
    public enum LogonUserLogonType
    {
        Interactive = 2,
        Network = 3,
        /// <summary>The process keeps its identity; the account is used for network access only.</summary>
        NewCredentials = 9,
        LOGON32_LOGON_NEW_CREDENTIALS = NewCredentials
    }

    public interface IImpersonator : IDisposable
    {
        void Impersonate();

        void Undo();
    }

    /// <summary>Logs on as the account once (again after Refresh) and impersonates it between Impersonate and Undo.</summary>
    public class Impersonator : IImpersonator
    {
        const int LOGON32_PROVIDER_WINNT50 = 3;

        readonly string domain;
        readonly string userName;
        readonly SecureString password;
        readonly LogonUserLogonType logonType;
        IntPtr token = IntPtr.Zero;
        WindowsImpersonationContext context;

        public Impersonator(string domain, string userName, SecureString password, LogonUserLogonType logonType)
        {
            this.domain = domain;
            this.userName = userName;
            this.password = password;
            this.logonType = logonType;
        }

        static bool OnWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public void Impersonate()
        {
            if (!OnWindows || context != null)
                return;
            if (token == IntPtr.Zero)
                LogOn();
            context = WindowsIdentity.Impersonate(token);
        }

        public void Undo()
        {
            context?.Undo();
            context = null;
        }

        /// <summary>Logs on again (the next Impersonate uses a new logon).</summary>
        public void Refresh()
        {
            Undo();
            CloseToken();
        }

        public void Dispose()
        {
            Undo();
            CloseToken();
        }

        void LogOn()
        {
            var passwordPtr = password == null ? IntPtr.Zero : Marshal.SecureStringToGlobalAllocUnicode(password);
            try
            {
                if (!LogonUser(userName, domain, passwordPtr, (int)logonType, LOGON32_PROVIDER_WINNT50, out token))
                    throw new global::UAVR.Common.Impersonation.ImpersonationException($"Unable to log on as {domain}\\{userName}", new Win32Exception(Marshal.GetLastWin32Error()));
            }
            finally
            {
                if (passwordPtr != IntPtr.Zero)
                    Marshal.ZeroFreeGlobalAllocUnicode(passwordPtr);
            }
        }

        void CloseToken()
        {
            if (token != IntPtr.Zero)
                CloseHandle(token);
            token = IntPtr.Zero;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool LogonUser(string userName, string domain, IntPtr password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr handle);
    }

    /// <summary>Does nothing: the process's own identity is used.</summary>
    class NoImpersonator : IImpersonator
    {
        public void Impersonate()
        {
        }

        public void Undo()
        {
        }

        public void Dispose()
        {
        }
    }

    public static class ImpersonatorFactory
    {
        /// <summary>
        /// The impersonator for the archive (long-term storage) account: a new-credentials logon,
        /// or none when no account is configured.
        /// </summary>
        public static IImpersonator CreateLtsImpersonator(NetworkCredential account)
        {
            if (account == null || string.IsNullOrEmpty(account.UserName))
                return new NoImpersonator();
            return new Impersonator(account.Domain, account.UserName, account.SecurePassword, LogonUserLogonType.NewCredentials);
        }
    }
}
