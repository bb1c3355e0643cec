using System;

namespace Ellavan.Common.Compression
{
    /// <summary>
    /// A gzip file could not be opened, read or written.
    /// </summary>
    public class GZlibException : Exception
    {
        public GZlibException(string message) : base(message)
        {
        }
    }
}
