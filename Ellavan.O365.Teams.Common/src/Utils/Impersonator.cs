/*
 * Logs a Windows account on with a password, keeps a duplicated logon token, and runs callbacks
 * under that identity. The constructor parses the account name, obtains and duplicates a token,
 * and always closes the intermediate handle. Impersonate may then be called any number of times.
 * Dispose closes the duplicate and zeroes the field, after which Impersonate throws
 * ObjectDisposedException.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Ellavan.O365.Teams.Common.Utils
{
    public class Impersonator : IImpersonator
    {
        private readonly string domain;
        private readonly string username;
        private IntPtr token = IntPtr.Zero;

        public Impersonator(string user, string password)
        {
            SplitUser(user, out username, out domain);

            // Stays true only if the interactive logon succeeds. It is set false when the fallback
            // NEW_CREDENTIALS logon is used, and its value is logged for diagnosis.
            var impersonationLevelWasFlawedRefToken = true;

            var dupeToken = IntPtr.Zero;

            try
            {
                if (!NativeMethods.LogonUser(username, domain, password, LogonType.LOGON32_LOGON_INTERACTIVE,
                        LogonProvider.LOGON32_PROVIDER_DEFAULT, ref dupeToken))
                {
                    impersonationLevelWasFlawedRefToken = false;
                    if (!NativeMethods.LogonUser(username, domain, password,
                            LogonType.LOGON32_LOGON_NEW_CREDENTIALS, LogonProvider.LOGON32_PROVIDER_DEFAULT,
                            ref dupeToken))
                    {
                        // Both logon types failed, so the Win32 error code becomes the exception.
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                }

                // The duplicate is stored in token and used for every impersonation. The original
                // logon handle is closed in finally whether or not this call succeeds.
                if (!NativeMethods.DuplicateToken(dupeToken, 2, ref token))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                Logging.Logger.Verbose(
                    $"Impersonator constructor: impersonated token {token}; impersonationLevelWasFlawedRefToken={impersonationLevelWasFlawedRefToken}");
                Logging.Logger.Verbose($"Impersonator constructor: username {domain}\\{username}");
            }
            catch
            {
                // Releases the duplicate if it was already obtained, so a failed constructor keeps
                // no open token, then rethrows the original exception.
                Dispose();
                throw;
            }
            finally
            {
                if (dupeToken != IntPtr.Zero)
                {
                    try
                    {
                        NativeMethods.CloseHandle(dupeToken);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
        }

        public void Impersonate(Action actionPerformingByImpersonation)
        {
            // Disposing the returned context reverts to the previous identity, so the action runs
            // impersonated and the revert happens even if the action throws.
            using (ImpersonateImpl())
            {
                actionPerformingByImpersonation();
            }
        }

        public void Dispose()
        {
            if (token != IntPtr.Zero)
            {
                Logging.Logger.Verbose($"Impersonator Dispose(): closing impersonated token {token}");
                try
                {
                    NativeMethods.CloseHandle(token);
                }
                catch
                {
                    // ignored
                }

                // Zeroing makes repeated Dispose calls harmless and marks the object as disposed
                // for ImpersonateImpl.
                token = IntPtr.Zero;
            }
        }

        private static void SplitUser(string account, out string username, out string domain, bool throwIfNoDomain = false)
        {
            username = null;
            domain = null;
            string[] splitted = null;
            var splitDone = false;

            if (account?.Contains(@"\") == true)
            {
                splitted = account.Split('\\');
                if (splitted.Length == 2)
                {
                    domain = splitted[0];
                    username = splitted[1];
                    splitDone = true;
                }
            }

            if (!splitDone && account?.Contains("@") == true)
            {
                splitted = account.Split('@');
                if (splitted.Length == 2)
                {
                    username = splitted[0];
                    domain = splitted[1];
                    splitDone = true;
                }
            }

            if (!splitDone)
            {
                username = account;
            }

            if (throwIfNoDomain && String.IsNullOrEmpty(domain))
            {
                throw new ArgumentException("The account name is not in the correct format (domain\\account or account@domain: " + account + "). Domain is required.");
            }

            if (String.IsNullOrEmpty(username))
            {
                throw new ArgumentException("The account name is not in the correct format (domain\\account or account@domain: " + account + "). User name is empty.");
            }
        }

        /// <summary>
        /// A zero token is taken as disposed.
        /// </summary>
        private WindowsImpersonationContext ImpersonateImpl()
        {
            if (token == IntPtr.Zero)
            {
                throw new ObjectDisposedException("The object has been disposed");
            }

            return WindowsIdentity.Impersonate(token);
        }
    }
}
