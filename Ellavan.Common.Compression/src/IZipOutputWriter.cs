/*
 * Contract for writing a zip: PutNextEntry starts an entry and Write adds its bytes.
 */
using System;

namespace Ellavan.Common.Compression
{
    internal interface IZipOutputWriter : IDisposable
    {
        void PutNextEntry(ZipArchiveEntry entry);
        void Write(byte[] buffer, int index, int count);
    }
}
