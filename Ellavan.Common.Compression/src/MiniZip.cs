/*
 * Declares the P/Invoke bindings and marshaled structs for the native zip writer and reader,
 * following the minizip API. Writing goes in this order: open the archive, open a new entry with a
 * zip_fileinfo, write pinned bytes, close the entry, and finally close the archive. Reading opens
 * the archive and goes to the first entry. For each entry it fills unz_file_info_s or
 * unz_file_info64_s, opens the entry, reads until no bytes come back and closes it, then moves on
 * until the result equals MiniZipResult.UnZipEndOfListOfFile. The open calls return a raw IntPtr,
 * while most per-entry calls take a SafeHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace Ellavan.Common.Compression {
    /// <summary>
    /// Fixed arguments for native deflate setup: 15 is zlib's largest window (2^15 = 32768 bytes),
    /// 8 is its default memory level and 0 is its default strategy.
    /// </summary>
    internal static class ZipOptions {
        internal const int MaxWbits = 15;
        internal const int DefMemLevel = 8;
        internal const int DefaultStrategy = 0;
        internal const uint VersionMadeBy = 0;
    }

    internal static class ZipFlagBase {
        /// <summary>
        /// Sets bit 11 (value 2048) of an entry's general-purpose flag, which the ZIP format uses
        /// to mark names and comments as UTF-8; it is a value for the flag-base argument of the
        /// new-entry calls.
        /// </summary>
        internal const uint Utf8 = 1 << 11;
    }

    /// <summary>
    /// Mirrors the native broken-down time struct field for field. With sequential layout, the
    /// order and the 32-bit width of each field must match the native side, or every later field in
    /// the enclosing structs reads shifted data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct tm_zip {
        public uint tm_sec;
        public uint tm_min;
        public uint tm_hour;
        public uint tm_mday;
        /// <summary>
        /// Month counts from 0, so March is 2.
        /// </summary>
        public uint tm_mon;
        public uint tm_year;
    }

    /// <summary>
    /// Per-entry metadata filled by unzGetCurrentFileInfo64_ErrnoExt. It differs from
    /// unz_file_info_s only in its 64-bit compressed_size and uncompressed_size, so an entry of
    /// 5,000,000,000 bytes, above uint's maximum of 4,294,967,295, is reported correctly only here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct unz_file_info64_s {
        public uint version;
        public uint version_needed;
        public uint flag;
        public uint compression_method;
        public uint dosDate;
        public uint crc;
        public ulong compressed_size;
        public ulong uncompressed_size;
        public uint size_filename;
        public uint size_file_extra;
        public uint size_file_comment;

        /// <summary>
        /// These fields continue the same sequential layout after the blank line; tmu_date is
        /// embedded inline as a value, not as a pointer.
        /// </summary>
        public uint disk_num_start;
        public uint internal_fa;
        public uint external_fa;
        public tm_zip tmu_date;
    }

    /// <summary>
    /// Same layout with 32-bit sizes, for unzGetCurrentFileInfo_ErrnoExt; use the struct that
    /// matches the function called, because the out parameter is copied back using this struct's
    /// size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct unz_file_info_s {
        public uint version;
        public uint version_needed;
        public uint flag;
        public uint compression_method;
        public uint dosDate;
        public uint crc;
        public uint compressed_size;
        public uint uncompressed_size;
        public uint size_filename;
        public uint size_file_extra;
        public uint size_file_comment;

        public uint disk_num_start;
        public uint internal_fa;
        public uint external_fa;
        public tm_zip tmu_date;
    }

    /// <summary>
    /// Passed by ref to the new-entry calls, carrying the entry's time, DOS date and internal and
    /// external attribute words in native order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct zip_fileinfo {
        public tm_zip tmz_date;
        /// <summary>
        /// Dos date
        /// </summary>
        public uint dosDate;
        public uint internal_fa;
        public uint external_fa;
    }

    /// <summary>
    /// Only two results are named here; -100 equals ReturnCode.UNZ_END_OF_LIST_OF_FILE and ends a
    /// walk with unzGoToNextFile_ErrnoExt rather than signalling an error.
    /// </summary>
    internal enum MiniZipResult {
        ZipOk = 0,
        UnZipEndOfListOfFile = -100,
    }

    /// <summary>
    /// None of these imports sets CallingConvention, so they use the runtime default, unlike the
    /// Cdecl gz imports in ZlibNativeInterop.
    /// </summary>
    internal static class MiniZipNativeInterop {
        #region errno exports
        /// <summary>
        /// Each _ErrnoExt import adds a trailing out Int32 that the native side fills alongside the
        /// return value. The string path here is marshaled as ANSI, so characters outside the
        /// current code page do not survive; in minizip the int chooses create or append mode.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName, CharSet = CharSet.Ansi)]
        public static extern IntPtr zipOpen_ErrnoExt(String p0, int p1, out Int32 p2);

        /// <summary>
        /// Takes the path as a caller-encoded byte array; CharSet affects only string and char
        /// marshaling, so the bytes pass unchanged and need a trailing zero byte to be read as a C
        /// string.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName, CharSet = CharSet.Unicode)]
        public static extern IntPtr zipOpen64_ErrnoExt(byte[] p0, int p1, out Int32 p2);

        /// <summary>
        /// Takes the archive as a raw IntPtr plus an optional global comment marshaled as ANSI;
        /// once it returns, that pointer no longer refers to an open archive.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName, CharSet = CharSet.Ansi)]
        public static extern int zipClose_ErrnoExt(IntPtr p0, String p1, out Int32 p2);

        /// <summary>
        /// Ends the entry opened by a new-entry call; the marshaller holds a reference on the
        /// SafeHandle for the duration of the call.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName)]
        public static extern int zipCloseFileInZip_ErrnoExt(System.Runtime.InteropServices.SafeHandle p0, out Int32 p1);

        /// <summary>
        /// In the minizip signature, p1 is the entry name, p3/p4 and p5/p6 are the local and global
        /// extra fields with their lengths, and p7 is a comment. Then come p8 method, p9 level, p10
        /// the raw flag, and p11 to p13 window bits, memory level and strategy (the ZipOptions
        /// values). Last are p14 password, p15 the CRC for encryption, p16 version made by and p17
        /// the flag base, where ZipFlagBase.Utf8 fits.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName)]
        public static extern int zipOpenNewFileInZip4_ErrnoExt(System.Runtime.InteropServices.SafeHandle p0, byte[] p1, ref zip_fileinfo p2, byte[] p3, UInt32 p4, byte[] p5, UInt32 p6, byte[] p7, int p8, int p9, int p10, int p11, int p12, int p13, byte[] p14, UInt32 p15, UInt32 p16, UInt32 p17, out Int32 p18);

        /// <summary>
        /// Same as the 32-bit form plus p18, which in minizip asks for ZIP64 fields so that entry
        /// sizes can exceed 4,294,967,295 bytes.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName)]
        public static extern int zipOpenNewFileInZip4_64_ErrnoExt(System.Runtime.InteropServices.SafeHandle p0, byte[] p1, ref zip_fileinfo p2, byte[] p3, UInt32 p4, byte[] p5, UInt32 p6, byte[] p7, int p8, int p9, int p10, int p11, int p12, int p13, byte[] p14, UInt32 p15, UInt32 p16, UInt32 p17, int p18, out Int32 p19);

        /// <summary>
        /// p1 points to p2 bytes in unmanaged memory, or in a managed array that must stay pinned
        /// until the call returns.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName)]
        public static extern int zipWriteInFileInZip_ErrnoExt(System.Runtime.InteropServices.SafeHandle p0, IntPtr p1, UInt32 p2, out Int32 p3);
        #endregion errno exports

        /// <summary>
        /// Obsolete with error set to true turns any call to these older imports into a compile
        /// error, leaving the _ErrnoExt forms usable; the older ones take IntPtr where the newer
        /// ones take SafeHandle.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName, CharSet = CharSet.Ansi)]
        [Obsolete("Use version of function with errno code", true)]
        public static extern IntPtr zipOpen(String p0, int p1);

        [DllImport(ZlibModuleName.ModuleName, CharSet = CharSet.Unicode)]
        [Obsolete("Use version of function with errno code", true)]
        public static extern IntPtr zipOpen64(byte[] p0, int p1);

        [DllImport(ZlibModuleName.ModuleName, CharSet = CharSet.Ansi)]
        [Obsolete("Use version of function with errno code", true)]
        public static extern int zipClose(IntPtr p0, String p1);

        [DllImport(ZlibModuleName.ModuleName)]
        [Obsolete("Use version of function with errno code", true)]
        public static extern int zipCloseFileInZip(IntPtr p0);

        [DllImport(ZlibModuleName.ModuleName)]
        [Obsolete("Use version of function with errno code", true)]
        public static extern int zipOpenNewFileInZip4(IntPtr p0, byte[] p1, ref zip_fileinfo p2, byte[] p3, UInt32 p4, byte[] p5, UInt32 p6, byte[] p7, int p8, int p9, int p10, int p11, int p12, int p13, byte[] p14, UInt32 p15, UInt32 p16, UInt32 p17);

        [DllImport(ZlibModuleName.ModuleName)]
        [Obsolete("Use version of function with errno code", true)]
        public static extern int zipOpenNewFileInZip4_64(IntPtr p0, byte[] p1, ref zip_fileinfo p2, byte[] p3, UInt32 p4, byte[] p5, UInt32 p6, byte[] p7, int p8, int p9, int p10, int p11, int p12, int p13, byte[] p14, UInt32 p15, UInt32 p16, UInt32 p17, int p18);

        [DllImport(ZlibModuleName.ModuleName)]
        [Obsolete("Use version of function with errno code", true)]
        public static extern int zipWriteInFileInZip(IntPtr p0, IntPtr p1, UInt32 p2);

        /// <summary>
        /// EntryPoint fixes the native symbol independently of the C# method name, and LPStr sends
        /// the path as a zero-terminated ANSI string.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName, EntryPoint = "unzOpen_ErrnoExt", CharSet = CharSet.Ansi)]
        public static extern IntPtr unzOpen_ErrnoExt(
            [MarshalAsAttribute(UnmanagedType.LPStr)] String p0,
            out Int32 p1
        );

        /// <summary>
        /// Path as raw bytes, for names the ANSI code page cannot represent; CharSet.Ansi makes no
        /// difference to a byte[].
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName, EntryPoint = "unzOpen64_ErrnoExt", CharSet = CharSet.Ansi)]
        public static extern IntPtr unzOpen64_ErrnoExt(
            byte[] p0,
            out Int32 p1
        );

        [DllImport(ZlibModuleName.ModuleName, EntryPoint = "unzClose_ErrnoExt")]
        public static extern int unzClose_ErrnoExt(
            IntPtr p0,
            out Int32 p1
        );

        /// <summary>
        /// Unlike its neighbours it has no trailing out Int32; in minizip it returns UNZ_CRCERROR
        /// (-105) when a fully read entry's checksum does not match.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName, EntryPoint = "unzCloseCurrentFile")]
        public static extern int unzCloseCurrentFile(
            [InAttribute()] IntPtr p0
        );

        [DllImport(ZlibModuleName.ModuleName, EntryPoint = "unzGoToFirstFile_ErrnoExt")]
        public static extern int unzGoToFirstFile_ErrnoExt(
            System.Runtime.InteropServices.SafeHandle p0,
            out Int32 p1
        );

        /// <summary>
        /// Moves to the next entry and returns -100 after the last one, which is the exit condition
        /// for an enumeration loop.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName, EntryPoint = "unzGoToNextFile_ErrnoExt")]
        public static extern int unzGoToNextFile_ErrnoExt(
            System.Runtime.InteropServices.SafeHandle p0,
            out Int32 p1
        );

        /// <summary>
        /// Opens the current entry for unzReadCurrentFile_ErrnoExt and takes no password.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName, EntryPoint = "unzOpenCurrentFile_ErrnoExt")]
        public static extern int unzOpenCurrentFile_ErrnoExt(
            System.Runtime.InteropServices.SafeHandle p0,
            out Int32 p1
        );

        /// <summary>
        /// p2/p3, p4/p5 and p6/p7 are buffer and capacity pairs for the name, extra field and
        /// comment. In minizip a null buffer skips that part and a longer name is cut to the
        /// capacity, so size_filename gives the full length.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName, EntryPoint = "unzGetCurrentFileInfo_ErrnoExt")]
        public static extern int unzGetCurrentFileInfo_ErrnoExt(
            System.Runtime.InteropServices.SafeHandle p0,
            [OutAttribute()] out unz_file_info_s p1,
            byte[] p2,
            UInt32 p3,
            byte[] p4,
            UInt32 p5,
            byte[] p6,
            UInt32 p7,
            out Int32 p8
        );

        /// <summary>
        /// Same buffers as the 32-bit form, but fills unz_file_info64_s so that sizes above
        /// 4,294,967,295 bytes come through intact.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName, EntryPoint = "unzGetCurrentFileInfo64_ErrnoExt")]
        public static extern int unzGetCurrentFileInfo64_ErrnoExt(
            System.Runtime.InteropServices.SafeHandle p0,
            [OutAttribute()] out unz_file_info64_s p1,
            byte[] p2,
            UInt32 p3,
            byte[] p4,
            UInt32 p5,
            byte[] p6,
            UInt32 p7,
            out Int32 p8
        );

        /// <summary>
        /// Reads up to p2 decompressed bytes into pinned memory at p1. A positive result is the
        /// byte count, 0 means the entry is done and a negative value is an error, so a read loop
        /// stops at 0 or below.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName, EntryPoint = "unzReadCurrentFile_ErrnoExt")]
        public static extern int unzReadCurrentFile_ErrnoExt(
            System.Runtime.InteropServices.SafeHandle p0,
            IntPtr p1,
            UInt32 p2,
            out Int32 p3
        );

        /// <summary>
        /// Returns a long directly, with no trailing out Int32 and so no second code.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName, EntryPoint = "unzGetCurrentFileZStreamPos64")]
        public static extern long unzGetCurrentFileZStreamPos64(
            System.Runtime.InteropServices.SafeHandle p0
        );

        /// <summary>
        /// Older forms kept as compile errors. All of them except unzReadCurrentFile set no
        /// EntryPoint, so the method name itself must match the native symbol.
        /// </summary>
        [DllImport(ZlibModuleName.ModuleName, CharSet = CharSet.Ansi)]
        [Obsolete("Use version of function with errno code", true)]
        public static extern IntPtr unzOpen(
            [MarshalAsAttribute(UnmanagedType.LPStr)] String p0
        );

        [DllImport(ZlibModuleName.ModuleName, CharSet = CharSet.Unicode)]
        [Obsolete("Use version of function with errno code", true)]
        public static extern IntPtr unzOpen64(
            byte[] p0
        );

        [DllImport(ZlibModuleName.ModuleName)]
        [Obsolete("Use version of function with errno code", true)]
        public static extern int unzClose(
            IntPtr p0
        );

        [DllImport(ZlibModuleName.ModuleName)]
        [Obsolete("Use version of function with errno code", true)]
        public static extern int unzGoToFirstFile(
            [InAttribute()] IntPtr p0
        );

        [DllImport(ZlibModuleName.ModuleName)]
        [Obsolete("Use version of function with errno code", true)]
        public static extern int unzGoToNextFile(
            [InAttribute()] IntPtr p0
        );

        [DllImport(ZlibModuleName.ModuleName)]
        [Obsolete("Use version of function with errno code", true)]
        public static extern int unzOpenCurrentFile(
            [InAttribute()] IntPtr p0
        );

        [DllImport(ZlibModuleName.ModuleName, CharSet = CharSet.Ansi)]
        [Obsolete("Use version of function with errno code", true)]
        public static extern int unzGetCurrentFileInfo(
            [InAttribute()] IntPtr p0,
            [OutAttribute()] out unz_file_info_s p1,
            byte[] p2,
            UInt32 p3,
            byte[] p4,
            UInt32 p5,
            byte[] p6,
            UInt32 p7
        );

        [DllImport(ZlibModuleName.ModuleName, CharSet = CharSet.Ansi)]
        [Obsolete("Use version of function with errno code", true)]
        public static extern int unzGetCurrentFileInfo64(
            [InAttribute()] IntPtr p0,
            [OutAttribute()] out unz_file_info64_s p1,
            byte[] p2,
            UInt32 p3,
            byte[] p4,
            UInt32 p5,
            byte[] p6,
            UInt32 p7
        );

        [DllImport(ZlibModuleName.ModuleName, EntryPoint = "unzReadCurrentFile")]
        [Obsolete("Use version of function with errno code", true)]
        public static extern int unzReadCurrentFile(
            IntPtr p0, 
            IntPtr p1,
            uint p2
        );
    }
}
