namespace Ellavan.Common.Compression.Zlib.Deflate
{
    /// <summary>
    /// Picks the stream header: gzip framing, raw deflate with no header or trailer, or the zlib
    /// header and trailer.
    /// </summary>
    public enum DeflateMode {
        GZIP,
        RAW_DEFLATE,
        ZLIB_DEFLATE
    }

    /// <summary>
    /// Same numbers as zlib's status codes and the first entries of ReturnCode.
    /// </summary>
    public enum DeflateOperationCode
    {
        Z_OK = 0,
        Z_STREAM_END = 1,
        Z_NEED_DICT = 2,
        Z_ERRNO = -1,
        Z_STREAM_ERROR = -2,
        Z_DATA_ERROR = -3,
        Z_MEM_ERROR = -4,
        Z_BUF_ERROR = -5,
        Z_VERSION_ERROR = -6
    }
}
