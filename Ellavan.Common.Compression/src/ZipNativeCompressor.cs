/*
 * Base class for the minizip compressor wrappers. Writing to and closing the current entry go
 * straight to the shared interop calls. Opening and closing the archive and opening an entry are
 * left to subclasses, which choose the 32- or 64-bit native functions.
 */
using System;
using System.Runtime.InteropServices;
using Ellavan.Common.Compression.Zlib.MiniZip.Core.Interop.Compressor;

namespace Ellavan.Common.Compression
{
    internal abstract class ZipNativeCompressor : IZipNativeCompressor
    {
        public abstract SafeHandle OpenZip(string archivePath, AppendMode appendMode, out int nativeFileErrorCode);
        public abstract int CloseZip(SafeHandle zipFileHandle, out int nativeFileErrorCode);
        public abstract int OpenFileInZip(SafeHandle zipHandle, byte[] entryName, ref zip_fileinfo zipEntryInfo, byte[] extraField, uint extraFieldLength, byte[] globalExtraField, uint globalExtraFieldLength, byte[] comment, int method, int level, int raw, int windowBits, int memLevel, int strategy, byte[] password, uint entryCrc, uint versionMadeBy, uint flagBase, out int nativeFileErrorCode);
        /// <summary>
        /// pointer must address at least length bytes; the native result and error code are
        /// returned unchecked for the caller to test.
        /// </summary>
        public int WriteInFileInZip(SafeHandle safeHandle, IntPtr pointer, uint length, out int nativeFileErrorCode)
        {
            return MiniZipNativeInterop.zipWriteInFileInZip_ErrnoExt(safeHandle, pointer, length, out nativeFileErrorCode);
        }
        public int CloseFileInZip(SafeHandle safeHandle, out int nativeFileErrorCode)
        {
            int closeFileInZipResult;
            closeFileInZipResult = MiniZipNativeInterop.zipCloseFileInZip_ErrnoExt(safeHandle, out nativeFileErrorCode);
            return closeFileInZipResult;
        }
    }
}
