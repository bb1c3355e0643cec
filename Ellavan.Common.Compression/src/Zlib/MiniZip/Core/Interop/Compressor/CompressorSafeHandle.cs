/*
 * Handle for a native zip being written; releasing it calls zipClose_ErrnoExt with null as its
 * second argument and returns its result and errno.
 */
using System;

namespace Ellavan.Common.Compression.Zlib.MiniZip.Core.Interop.Compressor
{
    internal class CompressorSafeHandle : BaseSafeHandle
    {
        public CompressorSafeHandle() : base(IntPtr.Zero)
        {
        }

        public CompressorSafeHandle(IntPtr handle) : base(handle)
        {
        }

        protected override int ReleaseHandleCore(out int errnoCode)
        {
            return MiniZipNativeInterop.zipClose_ErrnoExt(handle, null, out errnoCode);
        }
    }
}
