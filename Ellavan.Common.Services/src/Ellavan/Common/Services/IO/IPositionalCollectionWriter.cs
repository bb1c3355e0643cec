/*
 * Adds a settable 64-bit position to a collection writer.
 */
namespace Ellavan.Common.Services.IO
{
    public interface IPositionalCollectionWriter<T> : ICollectionWriter<T>
    {
        long Position { get; set; }
    }
}
