/*
 * Logs a Windows user on through native calls and keeps a duplicated impersonation token for
 * running code as that user. The constructor splits the account name, tries an interactive logon,
 * falls back to a network logon, and duplicates the result; the logon token itself is closed in a
 * finally block. A failure does not escape the constructor: the exception is swallowed and Dispose
 * runs, which normally leaves the handle zero so the first Impersonate call throws
 * ObjectDisposedException. Impersonate runs code under the token, and Dispose closes it.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;

namespace Ellavan.Common.SitLib.Management.Utils
{
    public class ImpersonationHelper : IDisposable
    {
        private IntPtr _handle = IntPtr.Zero;
        private bool _isInteractiveLogon = true;

        public ImpersonationHelper(string userName, string password)
        {
            string domainName = null;
            // A name with '@' is passed whole with a null domain; otherwise "DOMAIN\name" splits
            // into domain and user, a bare name keeps a null domain, and with "A\B\C" only A and B
            // are used.
            if (!userName.Contains('@'))
            {
                var names = userName.Split('\\');
                if (names.Length > 1)
                {
                    domainName = names[0];
                    userName = names[1];
                }
            }

            IntPtr tokenHandle = IntPtr.Zero;
            try
            {
                // Call LogonUserFix to obtain a handle to an access token.
                if (!NativeMethods.LogonUserFix(userName, domainName, password,
                            NativeMethods.LOGON32_LOGON_INTERACTIVE, NativeMethods.LOGON32_PROVIDER_DEFAULT, ref tokenHandle))
                {
                    // Recorded before the retry, so IsInteractiveLogon is false whenever the
                    // network logon was used, even if that one fails too.
                    SetIsInteractiveLogon(false);
                    if (!NativeMethods.LogonUserFix(userName, domainName, password,
                            NativeMethods.LOGON32_LOGON_NETWORK, NativeMethods.LOGON32_PROVIDER_DEFAULT, ref tokenHandle))
                    {
                        throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                    }
                }

                // Use DuplicateToken to obtain an impersonation token.
                if (!NativeMethods.DuplicateToken(tokenHandle, NativeMethods.SECURITY_IMPERSONATION, ref _handle))
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }

                VerboseTracer.Trace($"Impersonate ({domainName}\\{userName}) to token {_handle} ({IsInteractiveLogon}).");
            }
            catch
            {
                // Swallows the failure after releasing any duplicated handle, leaving an object
                // whose Impersonate throws.
                Dispose();
            }
            finally
            {
                // The logon token is only needed to make the duplicate, so it is closed on every
                // path, and a failing close is ignored.
                if (tokenHandle != IntPtr.Zero)
                {
                    try
                    {
                        NativeMethods.CloseHandle(tokenHandle);
                    }
                    catch
                    {
                    }
                }
            }
        }

        public bool IsInteractiveLogon
        {
            get { return _isInteractiveLogon; }
        }

        private void SetIsInteractiveLogon(bool value)
        {
            _isInteractiveLogon = value;
        }

        /// <summary>
        /// The caller owns the returned context and must Undo and dispose it; the Action overload
        /// does this for you.
        /// </summary>
        public WindowsImpersonationContext Impersonate()
        {
            VerboseTracer.Trace($"Perform impersonation by {_handle} handle");
            if (_handle == IntPtr.Zero)
            {
                throw new ObjectDisposedException("Impersonator");
            }

            return WindowsIdentity.Impersonate(_handle);
        }

        public void Impersonate(Action action)
        {
            WindowsImpersonationContext ctx = null;
            try
            {
                ctx = Impersonate();
                action();
            }
            finally
            {
                // ctx is null when Impersonate threw, so nothing is undone in that case.
                ctx?.Undo();
                ctx?.Dispose();
            }
        }

        public void Dispose()
        {
            // A handle of -1 is treated like no handle; resetting to zero makes a second Dispose
            // do nothing and makes later Impersonate calls throw.
            if (_handle != IntPtr.Zero && _handle != new IntPtr(-1))
            {
                VerboseTracer.Trace($"Dispose impersonation with {_handle} handle.");
                try
                {
                    NativeMethods.CloseHandle(_handle);
                }
                catch { }
                _handle = IntPtr.Zero;
            }
        }
    }
}

/// <summary>
/// Win32 interop declarations; SetLastError on the logon and duplicate calls is what lets
/// Marshal.GetLastWin32Error report their failure codes.
/// </summary>
internal static class NativeMethods
{
    // logon types passed to LogonUserFix - dwLogonType
    internal const Int32 LOGON32_LOGON_INTERACTIVE = 2;
    /// <summary>
    /// Network logon is the fallback tried when the interactive logon fails.
    /// </summary>
    internal const Int32 LOGON32_LOGON_NETWORK = 9;

    // logon provider passed to LogonUserFix - dwLogonProvider
    internal const Int32 LOGON32_PROVIDER_DEFAULT = 0;

    // impersonation level passed to DuplicateToken
    internal const Int32 SECURITY_IMPERSONATION = 2;

    [DllImport("CoreInterfaces.dll", EntryPoint = "LogonUserFix", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern bool LogonUserFix(
        string lpszUsername,    // user name 
        string lpszDomain,      // domain name
        string lpszPassword,    // password 
        int dwLogonType,        // logon type 
        int dwLogonProvider,    // logon provider 
        ref IntPtr phToken);    // receives access token handle 

    [DllImport("advapi32.dll", EntryPoint = "DuplicateToken", SetLastError = true, CharSet = CharSet.Auto)]
    internal static extern bool DuplicateToken(
        IntPtr existingTokenHandle,
        int impersonationLevel,
        ref IntPtr duplicateTokenHandle);

    [DllImport("kernel32.dll", EntryPoint = "CloseHandle", CharSet = CharSet.Auto)]
    internal static extern bool CloseHandle(IntPtr handle);
}
