/*
 * Running checksum contract: Update feeds bytes, Value reads or sets the total, and Reset
 * restarts.
 */
namespace Ellavan.Common.Compression.Zlib.Checksum {
    public interface IChecksum
    {
        long Value { get; set; }
        void Reset();
        void Update(int value);
        void Update(byte[] buffer);
        void Update(byte[] buffer, int offset, int count);
    }
}
