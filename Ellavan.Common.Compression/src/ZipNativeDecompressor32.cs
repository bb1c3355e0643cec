/*
 * Decompressor that uses the non-64 minizip entry points. The path is passed to unzOpen as a
 * string, entry info is read into the 32-bit struct and converted to the 64-bit one, and the
 * stream position cannot be queried.
 */
using System;
using System.Runtime.InteropServices;
using Ellavan.Common.Compression.Zlib.MiniZip.Core.Interop.Decompressor;

namespace Ellavan.Common.Compression
{
    internal class ZipNativeDecompressor32 : ZipNativeDecompressor
    {
        public override SafeHandle OpenZip(string archivePath, out int nativeFileErrorCode)
        {
            // Wrapping the raw handle at once means its later release goes through
            // DecompressorSafeHandle.CloseHandle.
            var decompressorSafeHandle = new DecompressorSafeHandle(MiniZipNativeInterop.unzOpen_ErrnoExt(archivePath, out nativeFileErrorCode));
            return decompressorSafeHandle;
        }

        public override int CloseZip(SafeHandle zipFileHandle, out int nativeFileErrorCode)
        {
            // Only a DecompressorSafeHandle is accepted; null gives ArgumentNullException and any
            // other type gives ArgumentException.
            DecompressorSafeHandle decompressorSafeHandle = zipFileHandle as DecompressorSafeHandle;
            if (decompressorSafeHandle != null)
            {
                return decompressorSafeHandle.CloseHandle(out nativeFileErrorCode);
            }
            if (zipFileHandle == null)
            {
                throw new ArgumentNullException("zipFileHandle");
            }
            throw new ArgumentException("Expected SafeFileHandle, found: " + zipFileHandle.GetType().FullName, "zipFileHandle");
        }

        public override int GetCurrentFileInZipInfo(SafeHandle zipFileHandle, out unz_file_info64_s unzFileInfo64S, byte[] nameBuffer, uint nameBufferSize, byte[] extraFieldBuffer, uint extraFieldBufferSize, byte[] commentBuffer, uint commentBufferSize, out int nativeFileErrorCode)
        {
            unz_file_info_s unzFileInfoS;
            var getCurrentFileInZipInfoResult = MiniZipNativeInterop.unzGetCurrentFileInfo_ErrnoExt(zipFileHandle, out unzFileInfoS, nameBuffer, nameBufferSize, extraFieldBuffer, extraFieldBufferSize, commentBuffer, commentBufferSize, out nativeFileErrorCode);
            // The struct is converted even when the native call failed, so the out value is always
            // assigned; the caller checks the returned result.
            unzFileInfo64S = ZipNativeConverter.ConvertTo(unzFileInfoS);
            return getCurrentFileInZipInfoResult;
        }

        public override long GetCurrentFilePosition(SafeHandle zipFileHandle)
        {
            // This always throws, so ZipInputReader.GetPosition cannot be used with this
            // decompressor.
            throw new NotSupportedException();
        }
    }
}
