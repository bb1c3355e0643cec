/*
 * Pins a byte array for the life of a safe handle, so native code can use fixed addresses into it.
 * The handle value is the array's start address, the indexer gives the address of any element, and
 * releasing the handle frees the pin.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using System.Runtime.Versioning;

namespace Ellavan.Common.Compression
{
    class SafeHandleBuffer : SafeHandleZeroOrMinusOneIsInvalid
    {
        readonly byte[] buffer;
        readonly GCHandle gch;

        public SafeHandleBuffer(byte[] buffer)
            : base(true)
        {
            this.buffer = buffer;
            gch = GCHandle.Alloc(this.buffer, GCHandleType.Pinned);
            SetHandle(gch.AddrOfPinnedObject());
        }

        public IntPtr this[int i]
        {
            get
            {
                return Marshal
                    .UnsafeAddrOfPinnedArrayElement(buffer, i);
            }
        }

        protected override bool ReleaseHandle()
        {
            if (!IsInvalid)
            {
                gch.Free();
            }
            return true;
        }
    }
}
