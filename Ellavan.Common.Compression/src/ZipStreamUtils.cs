using System;
using System.IO;

namespace Ellavan.Common.Compression
{
    /// <summary>
    /// ZipStreamUtils class. Provides useful methods for working with zip archive streams.
    /// </summary>
    public static class ZipStreamUtils
    {
        /// <summary>
        /// Copies one stream to another using specified buffer.
        /// </summary>
        /// <param name="source">The source stream.</param>
        /// <param name="destination">The destination stream.</param>
        /// <param name="buffer">The buffer.</param>
        /// <exception cref="ArgumentException">If any argument is null.</exception>
        public static void Copy(Stream source, Stream destination, byte[] buffer)
        {
            if (source == null || destination == null || buffer == null)
            {
                throw new ArgumentException();
            }

            while (true)
            {
                // Reads until Read returns 0 or less; the buffer length sets the chunk size, so an
                // empty buffer reads 0 at once and copies nothing.
                int count = source.Read(buffer, 0, buffer.Length);
                if (count <= 0)
                {
                    break;
                }
                // Only the bytes just read are written, so a short last read adds no stale buffer
                // bytes.
                destination.Write(buffer, 0, count);
            }
        }
    }
}
