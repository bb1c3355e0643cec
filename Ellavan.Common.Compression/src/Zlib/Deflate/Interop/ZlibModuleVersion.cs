/*
 * Fetches a pointer to the version string exported by zLibArchiver.dll on first use and caches it;
 * the init helpers pass VersionPtr to the native init calls, and Version reads it as an ANSI
 * string.
 */
using System;
using System.Runtime.InteropServices;

namespace Ellavan.Common.Compression.Zlib.Deflate.Interop
{
    internal static class ZlibModuleVersion
    {
        private static IntPtr _version;

        [DllImport("zLibArchiver.dll", EntryPoint = "zlibVersion")]
        private static extern IntPtr ZlibInternalVersion();

        internal static string Version
        {
            get { return Marshal.PtrToStringAnsi(VersionPtr); }
        }

        internal static IntPtr VersionPtr
        {
            get
            {
                // A zero pointer means the version has not been fetched yet.
                if (_version == IntPtr.Zero)
                    _version = ZlibInternalVersion();
                return _version;
            }
        }
    }
}
