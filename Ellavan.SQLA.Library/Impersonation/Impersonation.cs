// Part of Ellavan.SQLA.Library (in the namespace its callers name), written from its callers (153 SnapshotCollector): the logon and impersonation helpers of the SQL
// Server collector were lost. The logon is Windows' LogonUser; here (no Windows) it fails at run
// time and the collector's own error path runs.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Ellavan.SQLA.Common.Impersonation
{
    /// <summary>A logged-on account whose identity calls can run under; dispose it to log it off.</summary>
    public interface IImpersonationToken : IDisposable
    {
        WindowsIdentity Identity { get; }
    }

    /// <summary>Logs the configured account on (LogonUser, interactive logon).</summary>
    public sealed class LogonTokenProvider
    {
        private const int Logon32LogonInteractive = 2;
        private const int Logon32ProviderDefault = 0;

        private readonly string userName;
        private readonly string password;

        public LogonTokenProvider(string userName, string password)
        {
            this.userName = userName;
            this.password = password;
        }

        /// <summary>A "DOMAIN\user" name is split into its domain and user.</summary>
        public IImpersonationToken CreateToken()
        {
            string domain = null;
            string user = userName;
            int slash = userName == null ? -1 : userName.IndexOf('\\');
            if (slash >= 0)
            {
                domain = userName.Substring(0, slash);
                user = userName.Substring(slash + 1);
            }
            IntPtr handle;
            if (!LogonUser(user, domain, password, Logon32LogonInteractive, Logon32ProviderDefault, out handle))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return new ImpersonationToken(handle);
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);

        private sealed class ImpersonationToken : IImpersonationToken
        {
            private IntPtr handle;

            public ImpersonationToken(IntPtr handle)
            {
                this.handle = handle;
                Identity = new WindowsIdentity(handle);
            }

            public WindowsIdentity Identity { get; }

            public void Dispose()
            {
                Identity.Dispose();
                if (handle != IntPtr.Zero)
                {
                    CloseHandle(handle);
                    handle = IntPtr.Zero;
                }
            }
        }
    }

    /// <summary>Runs the current thread as the token's account until disposed.</summary>
    public sealed class ImpersonationContext : IDisposable
    {
        private readonly WindowsImpersonationContext context;

        public ImpersonationContext(IImpersonationToken token)
        {
            context = token.Identity.Impersonate();
        }

        public void Dispose()
        {
            context.Undo();
        }
    }
}
