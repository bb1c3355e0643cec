/*
 * Handle for a native zip being read; releasing it calls unzClose_ErrnoExt and returns its result
 * and the errno code it reports.
 */
using System;

namespace Ellavan.Common.Compression.Zlib.MiniZip.Core.Interop.Decompressor
{
    internal class DecompressorSafeHandle : BaseSafeHandle
    {
        public DecompressorSafeHandle() : base(IntPtr.Zero)
        {
        }

        public DecompressorSafeHandle(IntPtr handle) : base(handle)
        {
        }

        protected override int ReleaseHandleCore(out int errnoCode)
        {
            return MiniZipNativeInterop.unzClose_ErrnoExt(handle, out errnoCode);
        }
    }
}
