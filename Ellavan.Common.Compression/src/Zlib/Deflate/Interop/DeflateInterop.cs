/*
 * Binds zlib's deflate calls, each taking a pointer to a z_stream laid out as declared here. The
 * stream must stay at one unmanaged address from deflateInit2_ to deflateEnd, because zlib's
 * internal state refers back to it.
 */
using System;
using System.Runtime.InteropServices;

namespace Ellavan.Common.Compression.Zlib.Deflate.Interop {
    [StructLayout(LayoutKind.Sequential)]
    internal struct z_stream
    {
        internal IntPtr next_in;
        internal uint avail_in;
        internal uint total_in;
        internal IntPtr next_out;
        internal uint avail_out;
        internal uint total_out;
        internal IntPtr msg;
        internal IntPtr state;
        internal IntPtr zalloc;
        internal IntPtr zfree;
        internal IntPtr opaque;
        internal int data_type;
        internal uint adler;
        internal uint reserved;
    }

    internal static class DeflateNativeInterop
    {
        /// <summary>
        /// windowBits picks the framing: 15 gives a zlib header and trailer, -15 raw deflate and 31
        /// (15 + 16) gzip. zlibVersion and streamSize let zlib reject a mismatched build with -6.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName)]
        internal static extern int deflateInit2_(IntPtr strm, int level, int method, int windowBits, int memLevel, int strategy, IntPtr zlibVersion, int streamSize);

        [DllImport(ZlibModuleName.ModuleName)]
        internal static extern int deflate(IntPtr strm, int flush);

        [DllImport(ZlibModuleName.ModuleName)]
        internal static extern int deflateSetDictionary(IntPtr strm, IntPtr dictionary, uint dictLength);

        [DllImport(ZlibModuleName.ModuleName)]
        internal static extern int deflateReset(IntPtr strm);

        [DllImport(ZlibModuleName.ModuleName)]
        internal static extern int deflateEnd(IntPtr strm);
    }
}
