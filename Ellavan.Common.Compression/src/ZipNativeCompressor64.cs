/*
 * Compressor that uses the 64-bit minizip entry points, so archives are opened with zipOpen64 and
 * every new entry is opened with the zip64 argument set. Writing to and closing entries come from
 * the ZipNativeCompressor base class.
 */
using System;
using System.Runtime.InteropServices;
using Ellavan.Common.Compression.Zlib.MiniZip.Core.Interop.Compressor;

namespace Ellavan.Common.Compression
{
    internal class ZipNativeCompressor64 : ZipNativeCompressor
    {
        public override int OpenFileInZip(SafeHandle zipHandle, byte[] entryName, ref zip_fileinfo zipEntryInfo, byte[] extraField, uint extraFieldLength, byte[] globalExtraField, uint globalExtraFieldLength, byte[] comment, int method, int level, int raw, int windowBits, int memLevel, int strategy, byte[] password, uint entryCrc, uint versionMadeBy, uint flagBase, out int nativeFileErrorCode)
        {
            // This is passed as the zip64 argument of the native call, so every entry opened
            // through this class requests zip64.
            const int zip64 = 1;
            return MiniZipNativeInterop.zipOpenNewFileInZip4_64_ErrnoExt(zipHandle, entryName, ref zipEntryInfo, extraField, extraFieldLength, globalExtraField, globalExtraFieldLength, comment, method, level, raw, windowBits, memLevel, strategy, password, entryCrc, versionMadeBy, flagBase, zip64, out nativeFileErrorCode);
        }

        public override SafeHandle OpenZip(string archivePath, AppendMode appendMode, out int nativeFileErrorCode)
        {
            // Unlike the 32-bit variant, this converts the path with
            // ZipBytesConvertor.ConvertToUnicode first, and the native open receives that result,
            // not the string.
            var archivePathUnicode = ZipBytesConvertor.ConvertToUnicode(archivePath);
            var compressorSafeHandle = new CompressorSafeHandle(MiniZipNativeInterop.zipOpen64_ErrnoExt(archivePathUnicode, (int)appendMode, out nativeFileErrorCode));
            return compressorSafeHandle;
        }

        public override int CloseZip(SafeHandle zipFileHandle, out int nativeFileErrorCode)
        {
            // Only a CompressorSafeHandle is accepted; null gives ArgumentNullException and any
            // other handle type gives ArgumentException.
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
