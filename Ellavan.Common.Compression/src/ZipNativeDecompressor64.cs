/*
 * Decompressor that uses the 64-bit minizip entry points. The archive path is converted before
 * unzOpen64 is called, and entry info arrives directly in the 64-bit struct. The position of the
 * current entry's compressed stream can be queried.
 */
using System;
using System.Runtime.InteropServices;
using Ellavan.Common.Compression.Zlib.MiniZip.Core.Interop.Decompressor;

namespace Ellavan.Common.Compression
{
    internal class ZipNativeDecompressor64 : ZipNativeDecompressor
    {
        public override SafeHandle OpenZip(string archivePath, out int nativeFileErrorCode)
        {
            // The native open receives the converted path from ZipBytesConvertor.ConvertToUnicode,
            // not the string.
            var archivePathUnicode = ZipBytesConvertor.ConvertToUnicode(archivePath);
            var decompressorSafeHandle = new DecompressorSafeHandle(MiniZipNativeInterop.unzOpen64_ErrnoExt(archivePathUnicode, out nativeFileErrorCode));
            return decompressorSafeHandle;
        }

        public override int CloseZip(SafeHandle zipFileHandle, out int nativeFileErrorCode)
        {
            // Only a DecompressorSafeHandle can be closed; null gives ArgumentNullException and
            // any other handle type gives ArgumentException.
            var decompressorSafeHandle = zipFileHandle as DecompressorSafeHandle;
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
            // Unlike the 32-bit variant, no conversion is needed, because the native call fills
            // the 64-bit struct itself.
            var getCurrentFileInZipInfoResult = MiniZipNativeInterop.unzGetCurrentFileInfo64_ErrnoExt(zipFileHandle, out unzFileInfo64S, nameBuffer, nameBufferSize, extraFieldBuffer, extraFieldBufferSize, commentBuffer, commentBufferSize, out nativeFileErrorCode);
            return getCurrentFileInZipInfoResult;
        }

        public override long GetCurrentFilePosition(SafeHandle zipFileHandle)
        {
            // The value is returned as is, with no error code; the reader checks the handle before
            // calling.
            var currentFileZStreamPos = MiniZipNativeInterop.unzGetCurrentFileZStreamPos64(zipFileHandle);
            return currentFileZStreamPos;
        }
    }
}
