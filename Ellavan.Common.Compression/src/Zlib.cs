/*
 * Names the native module that every import here binds to, defines the result codes shared by the
 * zlib and zip calls, and declares the gzip file functions. The gz calls use Cdecl and pass
 * buffers as IntPtr with an int length, so callers must supply pinned or unmanaged memory and
 * check for negative returns.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Ellavan.Common.Compression {
    internal static class ZlibModuleName {
        public const string ModuleName = "zLibArchiver.dll";
    }
    
    /// <summary>
    /// Values 0 to -6 are zlib's own, and -100 and below are zip results. Each UNZ_ name that
    /// aliases a ZIP_ name shares its value, so Enum.ToString on -102 may print either name.
    /// </summary>
    public enum ReturnCode
    {
        Z_OK = 0,
        Z_STREAM_END = 1,
        Z_NEED_DICT = 2,
        Z_ERRNO = -1,
        Z_STREAM_ERROR = -2,
        Z_DATA_ERROR = -3,
        Z_MEM_ERROR = -4,
        Z_BUF_ERROR = -5,
        Z_VERSION_ERROR = -6,

        UNZ_END_OF_LIST_OF_FILE = -100,
        ZIP_PARAMERROR = -102,
        UNZ_PARAMERROR = ZIP_PARAMERROR,
        ZIP_BADZIPFILE = -103,
        UNZ_BADZIPFILE = ZIP_BADZIPFILE,
        ZIP_INTERNALERROR = -104,
        UNZ_INTERNALERROR = ZIP_INTERNALERROR,
        UNZ_CRCERROR = -105,
    }
    
    internal static class ZlibNativeInterop {
        /// <summary>
        /// Passes the path as UTF-16 through CharSet.Unicode, so names outside the ANSI code page
        /// still open; a zero pointer means the open failed.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr gzopen_w(string path, string mode);

        [DllImport(ZlibModuleName.ModuleName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr gzopen_w_flagExt(string path, string mode);

        [DllImport(ZlibModuleName.ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int gzclose(IntPtr file);

        [DllImport(ZlibModuleName.ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int gzwrite(IntPtr file, IntPtr buf, int len);

        [DllImport(ZlibModuleName.ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int gzread(IntPtr file, IntPtr buf, int len);

        [DllImport(ZlibModuleName.ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int gzgetc(IntPtr file);

        [DllImport(ZlibModuleName.ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int gzputc(IntPtr file, int c);

        [DllImport(ZlibModuleName.ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int gzeof(IntPtr file);
    }
}
