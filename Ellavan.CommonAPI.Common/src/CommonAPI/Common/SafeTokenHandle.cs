/*
 * Owns a native handle that is closed through NativeAPI.CloseHandle when disposed or finalized.
 * Zero and -1 count as invalid and are not closed.
 */
using System;
using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;

namespace Ellavan.CommonAPI.Common
{
    public class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeTokenHandle(IntPtr handle) : base(true)
        {
            SetHandle(handle);
        }
  
        protected override bool ReleaseHandle()
        {
            NativeAPI.CloseHandle(handle);
            return true;
        }
    }
}
