/*
 * A ZipException that carries, beside its message, the errno code a native call reported, exposed
 * through ErrnoCode.
 */
namespace Ellavan.Common.Compression.Zlib.MiniZip
{
    public class ZipExceptionWithErrnoCode : ZipException
    {
        private readonly int _errnoCode;

        public ZipExceptionWithErrnoCode(string message, int errnoCode) : base(message)
        {
            _errnoCode = errnoCode;
        }

        public int ErrnoCode
        {
            get { return _errnoCode; }
        }
    }
}
