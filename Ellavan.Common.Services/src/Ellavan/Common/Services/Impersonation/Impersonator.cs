/*
 * Logs a Windows account on through LogonUser with a chosen logon type. It then either
 * impersonates the current thread with that token or hands out contexts built on duplicates of it.
 * The token is kept in _token, created lazily by ImpersonateContext or freshly by Impersonate.
 * Undo releases it together with any active impersonation context.
 */
using Ellavan.Common.Services.Native;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Ellavan.Common.Services.Impersonation
{
    public class Impersonator : IImpersonator
    {
        private SafeTokenHandle _token;
        private WindowsImpersonationContext _impersonationContext;
        private string _password;
        private string _domain;
        private string _username;
        private NativeApi.LogonType _logonType;

        public Impersonator(string domain, string username, string password, NativeApi.LogonType logonType)
        {
            _domain = domain;
            _username = username;
            _password = password;
            _logonType = logonType;
        }

        public IImpersonationContext ImpersonateContext()
        {
            // If the token hasn't previously been retrieved, log on to get it.
            if (_token == null)
            {
                _token = logon();
            }

            // Each context receives its own duplicated handle, while the cached _token stays owned
            // by this instance until Undo.
            return new ImpersonationContext(duplicateToken());
        }

        private SafeTokenHandle logon()
        {
            IntPtr logonToken;
            // Provider 0 is the default logon provider. A failure becomes an ApplicationException
            // carrying the Win32 error code; NetworkImpersonator catches that exception type to
            // retry with another logon type.
            if (NativeApi.LogonUser(_username, _domain, _password,
                (int)_logonType, 0, out logonToken))
            {
                return new SafeTokenHandle(logonToken);
            }

            var errorCode = Marshal.GetLastWin32Error();
            var exceptionMessage = string.Format("LogonUser was failed. Win32 error: {0}.", errorCode);

            Trace.TraceError("LogonUser exception message: " + exceptionMessage);

            throw new ApplicationException(exceptionMessage);
        }

        public void Impersonate()
        {
            Trace.TraceInformation("Do impersonate. Domain: {0}. Username: {1}. Logon type: {2}.",
                _domain, _username, _logonType.ToString());

            // Logs on again on every call, even when ImpersonateContext has already cached a
            // token.
            _token = logon();

            _impersonationContext = WindowsIdentity.Impersonate(_token.DangerousGetHandle());
        }

        public void Undo()
        {
            // The context is disposed before the token it was created from; both fields are then
            // nulled, so repeated calls only write the trace.
            if (_impersonationContext != null)
            {
                _impersonationContext.Dispose();
                _impersonationContext = null;
            }

            if (_token != null)
            {
                _token.Dispose();
                _token = null;
            }

            Trace.TraceInformation("Do undo impersonation. Domain: {0}. Username: {1}.", _domain, _username);
        }

        public void Dispose()
        {
            Undo();
        }

        private SafeTokenHandle duplicateToken()
        {
            var duplicatedToken = IntPtr.Zero;
            if (!NativeApi.DuplicateToken(_token.DangerousGetHandle(), (int)NativeApi.SecurityImpersonationLevel.SecurityImpersonation, ref duplicatedToken))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return new SafeTokenHandle(duplicatedToken);
        }

        /// <summary>
        /// Returns a new DisabledImpersonator on each access.
        /// </summary>
        public static IImpersonator Default
        {
            get { return new DisabledImpersonator(); }
        }
    }
}
