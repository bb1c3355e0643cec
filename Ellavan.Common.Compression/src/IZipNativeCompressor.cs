/*
 * Native calls for writing a zip, used in this order: OpenZip opens or creates the archive as
 * AppendMode directs and returns its handle; for each entry, OpenFileInZip starts it,
 * WriteInFileInZip adds bytes and CloseFileInZip ends it; CloseZip finishes the archive. Each call
 * also reports an errno code through its out parameter.
 */
using System;
using System.Runtime.InteropServices;

namespace Ellavan.Common.Compression
{
    internal interface IZipNativeCompressor
    {
        SafeHandle OpenZip(string fileName, AppendMode appendMode, out int errnoCode);

        int OpenFileInZip(
            SafeHandle file,
            byte[] filename,
            ref zip_fileinfo zipfi,
            byte[] extrafield_local,
            uint size_extrafield_local,
            byte[] extrafield_global,
            uint size_extrafield_global,
            byte[] comment,
            int method,
            int level,
            int raw,
            int windowBits,
            int memLevel,
            int strategy,
            byte[] password,
            uint crcForCrypting,
            uint versionMadeBy,
            uint flagBase,
            out int errnoCode);

        /// <summary>
        /// The buffer is a raw pointer, so the memory behind it must hold count bytes and stay in
        /// place until the call returns.
        /// </summary>
        int WriteInFileInZip(SafeHandle file, IntPtr buffer, uint count, out int errnoCode);
        int CloseFileInZip(SafeHandle file, out int errnoCode);

        int CloseZip(SafeHandle file, out int errnoCode);
    }
}
