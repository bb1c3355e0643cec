/*
 * Wraps an LSA policy handle for the local machine or a named server. The handle is opened lazily
 * with view-local-information access unless another access mask is given. GetLsaInfo and
 * DangerousGetHandle both go through Init, so every query shares one handle that is opened at most
 * once. Failed LSA statuses are converted to Win32 error codes and thrown as Win32Exception.
 * Dispose, or the finalizer as a fallback, closes the handle.
 */
using System;
using System.Security.Permissions;
using System.Security;
using System.Runtime.InteropServices;

// http://forums.codeguru.com/showthread.php?162934-Listing-users-with-SeRemoteInteractiveLogonRight&p=990390#post990390
// http://msdn.microsoft.com/en-us/library/dd315053.aspx

namespace Ellavan.Common.SitLib.GroupMembers.Lsa
{
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    class LsaPolicy : IDisposable
    {
        string serverName;
        const PolicyObjectAccessRights defaultAccess = PolicyObjectAccessRights.PolicyViewLocalInformation;
        PolicyObjectAccessRights desiredAccess;
        bool isInit = false;

        public LsaPolicy(string serverName) : this(serverName, defaultAccess) { }
        public LsaPolicy(string serverName, PolicyObjectAccessRights desiredAccess)
        {
            this.serverName = serverName;
            this.desiredAccess = desiredAccess;
        }

        /// <summary>
        /// The flag is set only after OpenPolicy returns, so a failed open throws and is tried
        /// again on the next call. There is no locking, so concurrent first calls could each open a
        /// handle.
        /// </summary>
        void Init()
        {
            if (!isInit)
            {
                policyHandle = OpenPolicy(serverName, desiredAccess);
                isInit = true;
            }
        }

        public IntPtr DangerousGetHandle()
        {
            Init();
            return policyHandle;
        }

        /// <summary>
        /// The buffer is allocated by LSA and is not freed here, so the caller owns it. Its layout
        /// depends on pic.
        /// </summary>
        public IntPtr GetLsaInfo(PolicyInformationClass pic)
        {
            Init();
            IntPtr infoBuffer = IntPtr.Zero;
            int winError;

            if ((winError = NativeMethods.LsaNtStatusToWinError(NativeMethods.LsaQueryInformationPolicy(policyHandle, pic, out infoBuffer))) != 0)
                throw new System.ComponentModel.Win32Exception(winError);

            return infoBuffer;
        }

        private static IntPtr OpenPolicy(string serverName, PolicyObjectAccessRights desiredAccess)
        {
            LsaUnicodeString serverString = new LsaUnicodeString();
            IntPtr pServerString = IntPtr.Zero;

            try
            {
                // A null name leaves pServerString as zero, which LsaOpenPolicy takes as the local
                // system.
                if (serverName != null)
                {
                    serverString.Buffer = Marshal.StringToHGlobalUni(serverName);
                    // Length counts bytes, not characters, at two per UTF-16 unit. For example,
                    // "srv01" gives Length 10 and MaximumLength 12, which leaves room for the
                    // terminating null that StringToHGlobalUni writes.
                    serverString.Length = (UInt16)(2 * serverName.Length);
                    serverString.MaximumLength = (UInt16)(serverString.Length + 2);
                    pServerString = Marshal.AllocHGlobal(Marshal.SizeOf(serverString));
                    Marshal.StructureToPtr(serverString, pServerString, false);
                }

                LsaObjectAttributes objAttrs = new LsaObjectAttributes();
                IntPtr hPolicy = IntPtr.Zero;
                int winError;

                if ((winError = NativeMethods.LsaNtStatusToWinError
                    (NativeMethods.LsaOpenPolicy(pServerString, ref objAttrs, desiredAccess, ref hPolicy))) != 0)
                {
                    throw new System.ComponentModel.Win32Exception(winError);
                }

                return hPolicy;
            }
            finally
            {
                // Both buffers are allocated only when a name was given, so this single check
                // covers freeing both.
                if (pServerString != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pServerString);
                    Marshal.FreeHGlobal(serverString.Buffer);
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        bool disposed = false;
        IntPtr policyHandle;

        /// <summary>
        /// The disposed flag makes repeated calls do nothing. The disposing argument is not
        /// consulted because only the unmanaged handle is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Call the appropriate methods to clean up   
                // unmanaged resources here.   
                if (policyHandle != IntPtr.Zero &&
                    policyHandle != NativeMethods.INVALID_HANDLE_VALUE)
                {
                    // Close failures are swallowed so that neither Dispose nor the finalizer ever
                    // throws.
                    try
                    {
                        int err = NativeMethods.LsaNtStatusToWinError(NativeMethods.LsaClose(policyHandle));
                        if (err != 0)
                            throw new System.ComponentModel.Win32Exception(err);
                    }
                    catch { }
                }
                // Note disposing has been done.
                disposed = true;
            }
        }

        ~LsaPolicy()
        {
            Dispose(false);
        }

        #endregion
    }

}
