/*
 * Base class for the minizip decompressor wrappers. Moving between entries, opening the current
 * entry, reading from it and closing it call the shared interop functions directly. Opening and
 * closing the archive, reading entry info and reporting the stream position are left to the 32-
 * and 64-bit subclasses.
 */
using System;
using System.Runtime.InteropServices;
using Ellavan.Common.Compression.Zlib.MiniZip.Core.Interop.Decompressor;

namespace Ellavan.Common.Compression
{
    internal abstract class ZipNativeDecompressor : IZipNativeDecompressor
    {
        public abstract SafeHandle OpenZip(string archivePath, out int nativeFileErrorCode);

        public abstract int CloseZip(SafeHandle zipFileHandle, out int nativeFileErrorCode);

        public abstract int GetCurrentFileInZipInfo(SafeHandle zipFileHandle, out unz_file_info64_s unzFileInfo64S, byte[] nameBuffer, uint nameBufferSize, byte[] extraFieldBuffer, uint extraFieldBufferSize, byte[] commentBuffer, uint commentBufferSize, out int nativeFileErrorCode);

        public abstract long GetCurrentFilePosition(SafeHandle zipFileHandle);

        public int GoToFirstFileInZip(SafeHandle zipFileHandle, out int nativeFileErrorCode)
        {
            // Results and error codes are returned raw; ZipInputReader passes them to
            // ZipStreamErrorHelper.
            return MiniZipNativeInterop.unzGoToFirstFile_ErrnoExt(zipFileHandle, out nativeFileErrorCode);
        }

        public int GoToNextFileInZip(SafeHandle zipFileHandle, out int nativeFileErrorCode)
        {
            return MiniZipNativeInterop.unzGoToNextFile_ErrnoExt(zipFileHandle, out nativeFileErrorCode);
        }

        public int OpenCurrentFileInZip(SafeHandle zipFileHandle, out int nativeFileErrorCode)
        {
            var result = MiniZipNativeInterop.unzOpenCurrentFile_ErrnoExt(zipFileHandle, out nativeFileErrorCode);
            return result;
        }

        public int ReadCurrentFile(SafeHandle zipFileHandle, IntPtr buffer, uint bufferLength, out int nativeFileErrorCode)
        {
            return MiniZipNativeInterop.unzReadCurrentFile_ErrnoExt(zipFileHandle, buffer, bufferLength, out nativeFileErrorCode);
        }

        public int CloseCurrentFileInZip(SafeHandle zipFileHandle)
        {
            // Unlike the other calls, this one passes the raw pointer from DangerousGetHandle and
            // reports no error code, so only the result code is available to check.
            return MiniZipNativeInterop.unzCloseCurrentFile(zipFileHandle.DangerousGetHandle());
        }
    }
}
