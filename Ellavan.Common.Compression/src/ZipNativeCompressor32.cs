/*
 * Compressor that uses the non-64 minizip entry points: the archive path is handed to the native
 * open as a string, and new entries are opened without the zip64 argument.
 */
using System;
using System.Runtime.InteropServices;
using Ellavan.Common.Compression.Zlib.MiniZip.Core.Interop.Compressor;

namespace Ellavan.Common.Compression
{
    internal class ZipNativeCompressor32 : ZipNativeCompressor
    {
        public override SafeHandle OpenZip(string archivePath, AppendMode appendMode, out int nativeFileErrorCode)
        {
            // The raw native handle is wrapped at once, so its release goes through
            // CompressorSafeHandle; a failed open is left for the caller to detect from the handle
            // and the error code.
            var compressorSafeHandle = new CompressorSafeHandle(MiniZipNativeInterop.zipOpen_ErrnoExt(archivePath, (int)appendMode, out nativeFileErrorCode));
            return compressorSafeHandle;
        }

        public override int OpenFileInZip(SafeHandle zipHandle, byte[] entryName, ref zip_fileinfo zipEntryInfo, byte[] extraField, uint extraFieldLength, byte[] globalExtraField, uint globalExtraFieldLength, byte[] comment, int method, int level, int raw, int windowBits, int memLevel, int strategy, byte[] password, uint entryCrc, uint versionMadeBy, uint flagBase, out int nativeFileErrorCode)
        {
            return MiniZipNativeInterop.zipOpenNewFileInZip4_ErrnoExt(zipHandle, entryName, ref zipEntryInfo, extraField, extraFieldLength, globalExtraField, globalExtraFieldLength, comment, method, level, raw, windowBits, memLevel, strategy, password, entryCrc, versionMadeBy, flagBase, out nativeFileErrorCode);
        }

        public override int CloseZip(SafeHandle zipFileHandle, out int nativeFileErrorCode)
        {
            // Only a CompressorSafeHandle can be closed here, through its own CloseHandle; null
            // raises ArgumentNullException and any other handle type raises ArgumentException
            // naming that type.
            CompressorSafeHandle compressorSafeHandle = zipFileHandle as CompressorSafeHandle;
            if (compressorSafeHandle != null)
            {
                return compressorSafeHandle.CloseHandle(out nativeFileErrorCode);
            }
            if (zipFileHandle == null)
            {
                throw new ArgumentNullException("zipFileHandle");
            }
            throw new ArgumentException("Expected SafeFileHandle, found: " + zipFileHandle.GetType().FullName, "zipFileHandle");
        }
    }
}
