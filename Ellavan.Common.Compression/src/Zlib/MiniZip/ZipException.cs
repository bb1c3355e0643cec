using System;

namespace Ellavan.Common.Compression.Zlib.MiniZip
{
    /// <summary>
    /// A failure of the zip layer: a bad handle, bad arguments, a failed close, or an exception
    /// caught while a native handle was released.
    /// </summary>
    public class ZipException : Exception
    {
        public ZipException(string message) : base(message)
        {
        }

        public ZipException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }
}
