/*
 * Owns unmanaged memory that is freed with Marshal.FreeHGlobal when the handle is disposed or
 * finalized. Zero and -1 count as invalid and are never freed.
 */
using System;
using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

namespace Ellavan.CommonAPI.Common
{
    public class SafeHGlobalHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeHGlobalHandle(IntPtr handle) : base(true)
        {
            SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }
    }
}
