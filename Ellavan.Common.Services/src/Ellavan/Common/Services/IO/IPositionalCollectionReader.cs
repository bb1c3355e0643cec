/*
 * Adds a settable position to a collection reader, so reading can continue from another offset.
 */
namespace Ellavan.Common.Services.IO
{
    public interface IPositionalCollectionReader<T> : ICollectionReader<T>
    {
        long Position { get; set; }
    }
}
