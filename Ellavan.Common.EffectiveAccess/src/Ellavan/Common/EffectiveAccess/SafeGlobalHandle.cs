/*
 * Owns a block of unmanaged memory allocated by Marshal.AllocHGlobal. SafeHandle calls
 * ReleaseHandle to free it with FreeHGlobal when the handle is disposed or finalized.
 */
using System;
using System.Runtime.InteropServices;

namespace Ellavan.Common.EffectiveAccess
{
    public class SafeGlobalHandle : SafeHandle
    {
        public SafeGlobalHandle(int size)
            : base(IntPtr.Zero, true)
        {
            // The base is built with ownsHandle true, so the block assigned here is released
            // later.
            handle = Marshal.AllocHGlobal(size);
        }

        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }

        public override bool IsInvalid
        {
            get { return handle == IntPtr.Zero; }
        }
    }
}
