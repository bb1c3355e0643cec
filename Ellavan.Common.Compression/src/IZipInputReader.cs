/*
 * Contract for reading a zip entry by entry: GetNextEntry selects an entry and Read fills a caller
 * buffer from it.
 */
using System;

namespace Ellavan.Common.Compression
{
    internal interface IZipInputReader : IDisposable
    {
        bool Available { get; }
        long GetPosition();
        ZipArchiveEntry GetNextEntry();
        int Read(byte[] buffer, int index, int count);
    }
}
