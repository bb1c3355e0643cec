/*
 * Flush argument values for the native deflate and inflate calls.
 */
namespace Ellavan.Common.Compression.Zlib.Deflate.Interop {
	internal enum FlushMode
	{
		Z_NO_FLUSH = 0,
		Z_PARTIAL_FLUSH = 1,
		Z_SYNC_FLUSH = 2,
		Z_FULL_FLUSH = 3,
		Z_FINISH = 4,
        Z_BLOCK = 5,
		Z_TREES = 6
	}
}
