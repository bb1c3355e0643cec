/*
 * Native calls for reading a zip: OpenZip returns a handle, GoToFirstFileInZip and
 * GoToNextFileInZip move the current entry, and GetCurrentFileInZipInfo fills the info struct and
 * the caller's name, extra-field and comment buffers up to the given sizes. OpenCurrentFileInZip,
 * ReadCurrentFile and CloseCurrentFileInZip stream the entry's bytes, and CloseZip ends the
 * session.
 */
using System;
using System.Runtime.InteropServices;

namespace Ellavan.Common.Compression
{
    internal interface IZipNativeDecompressor
    {
        SafeHandle OpenZip(string fileName, out int errnoCode);
        int GoToFirstFileInZip(SafeHandle file, out int errnoCode);
        int GoToNextFileInZip(SafeHandle file, out int errnoCode);

        int GetCurrentFileInZipInfo(
            SafeHandle file,
            out unz_file_info64_s fileInfo,
            byte[] filename,
            uint size_filename,
            byte[] extraField,
            uint size_extraField,
            byte[] comment,
            uint size_comment,
            out int errnoCode);
        /// <summary>
        /// Unlike the calls around them, these two report no errno code.
        /// </summary>
        long GetCurrentFilePosition(SafeHandle file);

        int OpenCurrentFileInZip(SafeHandle file, out int errnoCode);
        int ReadCurrentFile(SafeHandle file, IntPtr buffer, uint count, out int errnoCode);
        int CloseCurrentFileInZip(SafeHandle file);

        int CloseZip(SafeHandle file, out int errnoCode);
    }
}
