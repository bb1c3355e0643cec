/*
 * Checks that a set of credentials can log on with a given logon type and that the resulting token
 * belongs to the administrators alias group. CheckWrongUserAccount runs its steps in a fixed
 * order: log on, duplicate the token for impersonation, build the group SID, then test membership.
 * Each failure goes to AccountWarnings.ThrowAccountWarning with a reason value and a message. The
 * finally block releases whatever the completed steps had obtained, whether or not a later step
 * throws.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.Common.Validation
{
    public static class AccountChecker
    {
        public static void CheckWrongUserAccount(string domainName,
                                                 string userName,
                                                 string password,
                                                 NativeAPI.LogonType logonType)
        {
            Trace.TraceInformation("Check wrong user account: {0}\\{1}", domainName, userName);

            IntPtr processToken = IntPtr.Zero;
            IntPtr sid = IntPtr.Zero;
            IntPtr duplicatedTokenHandle = IntPtr.Zero;
            
            try
            {
                // Each step returns a handle the next one needs, so the order cannot change;
                // CheckTokenMembership needs an impersonation token, which is why the logon token
                // is duplicated first.
                processToken = LogonUser(domainName, userName, password, logonType);
                duplicatedTokenHandle = DuplicateToken(processToken);
                sid = GetAdministratorsGroupSIDByPerfomance();
                ValidateLocalAdministratorMembership(duplicatedTokenHandle, sid);
            }
            finally
            {
                // Runs even when a step throws. The zero checks in CloseHandle and before FreeSid
                // skip resources that were never obtained. The SID is released with FreeSid
                // because AllocateAndInitializeSid allocated it.
                CloseHandle(processToken);
                CloseHandle(duplicatedTokenHandle);
                if (sid != IntPtr.Zero)
                    NativeAPI.FreeSid(sid);
            }
        }

        private static IntPtr LogonUser(string domain, string userName, 
                                        string password, NativeAPI.LogonType logonType)
        {
            IntPtr processToken = IntPtr.Zero;

            // The provider argument 0 is the default logon provider; processToken is filled only
            // on success.
            if (!NativeAPI.LogonUser(userName, domain, password, (int)logonType, 0, out processToken))
            {
                // Read at once, before GetErrorMessage calls FormatMessage and could change the
                // thread's last error.
                int lastError = Marshal.GetLastWin32Error();

                // The not-granted logon type error is passed with the batch-job reason, ahead of
                // the general-reason call that covers every other code.
                if (lastError == NativeAPI.ERROR_LOGON_TYPE_NOT_GRANTED)
                    AccountWarnings.ThrowAccountWarning(AccountWarningReason.LogonAsBatchJobIssue,
                                                        ExceptionHelper.GetErrorMessage(lastError));

                AccountWarnings.ThrowAccountWarning(AccountWarningReason.AccountGeneralIssue,
                                                    ExceptionHelper.GetErrorMessage(lastError));
            }


            // Guards against a call that reported success but still produced a zero handle.
            CheckIntPtrInitialization(processToken, "Initialization of processToken failed.");

            return processToken;
        }

        private static void CheckIntPtrInitialization(IntPtr ptr, string message)
        {
            if (ptr == IntPtr.Zero)
                AccountWarnings.ThrowAccountWarning(AccountWarningReason.AccountGeneralIssue, message);
        }

        private static void CloseHandle(IntPtr intPtr)
        {
            if (intPtr != IntPtr.Zero) 
                NativeAPI.CloseHandle(intPtr);
        }

        private static IntPtr GetAdministratorsGroupSIDByPerfomance()
        {
            NativeAPI.SidIdentifierAuthority sidIdentifierAuthority;
            // The identifier authority and the two named RIDs fill the SID's two sub-authorities;
            // the remaining six slots are unused and passed as zero.
            sidIdentifierAuthority.Value = new byte[] { 0, 0, 0, 0, 0, 5 };
            IntPtr sid = IntPtr.Zero;

            if (!NativeAPI.AllocateAndInitializeSid(
                        ref sidIdentifierAuthority, 2, 
                        NativeAPI.SECURITY_BUILTIN_DOMAIN_RID, 
                        NativeAPI.DOMAIN_ALIAS_RID_ADMINS, 
                        0, 0, 0, 0, 0, 0, out sid))
            {
                AccountWarnings.ThrowAccountWarning(AccountWarningReason.AccountGeneralIssue, 
                                                    GetLastErrorMessage());
            }

            CheckIntPtrInitialization(sid, "Initialization of sid failed.");

            return sid;
        }

        private static IntPtr DuplicateToken(IntPtr processToken)
        {
            IntPtr duplicatedToken = IntPtr.Zero;

            // SecurityImpersonation gives a token that CheckTokenMembership accepts; the duplicate
            // is a separate handle and is closed separately in the finally block.
            if (!NativeAPI.DuplicateToken(processToken, 
                          (int)NativeAPI.SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, 
                          out duplicatedToken))
            {
                AccountWarnings.ThrowAccountWarning(AccountWarningReason.AccountGeneralIssue, GetLastErrorMessage());
            }

            CheckIntPtrInitialization(duplicatedToken, "Initialization of duplicatedToken failed.");

            return duplicatedToken;
        }

        private static void ValidateLocalAdministratorMembership(IntPtr impersonatedTokenHandle, IntPtr sid)
        {
            Trace.TraceInformation("Validate local administrator membership");

            bool result = false;

            // A false return means the check itself failed and gets the general reason; a true
            // return with result false means the account is simply not a member.
            if (!NativeAPI.CheckTokenMembership(impersonatedTokenHandle, sid, out result))
            {
                AccountWarnings.ThrowAccountWarning(AccountWarningReason.AccountGeneralIssue, GetLastErrorMessage());
            }

            if (!result)
            {
                // Non-membership gets its own reason, with an empty message.
                AccountWarnings.ThrowAccountWarning(AccountWarningReason.LocalAdminIssue, String.Empty);
            }
        }

        private static string GetLastErrorMessage()
        {
            // Must be called directly after the failing native call, so the last error still
            // belongs to that call.
            return ExceptionHelper.GetErrorMessage(Marshal.GetLastWin32Error());
        }
    }
}
