/*
 * Binds zlib's inflate calls, which take the same unmanaged z_stream pointer as deflate.
 */
using System;
using System.Runtime.InteropServices;

namespace Ellavan.Common.Compression.Zlib.Deflate.Interop {
    internal static class InflateNativeInterop
    {
        /// <summary>
        /// windowBits 15 expects a zlib header, -15 raw data, and 47 (15 + 32) detects zlib or
        /// gzip; after inflate returns 2, call inflateSetDictionary and then inflate again.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName)]
        internal static extern int inflateInit2_(IntPtr strm, int windowBits, IntPtr zlibVersion, int streamSize);

        [DllImport(ZlibModuleName.ModuleName)]
        internal static extern int inflate(IntPtr strm, int flush);

        [DllImport(ZlibModuleName.ModuleName)]
        internal static extern int inflateSetDictionary(IntPtr strm, IntPtr dictionary, uint dictLength);

        [DllImport(ZlibModuleName.ModuleName)]
        internal static extern int inflateReset(IntPtr strm);

        [DllImport(ZlibModuleName.ModuleName)]
        internal static extern int inflateEnd(IntPtr strm);
    }
}
