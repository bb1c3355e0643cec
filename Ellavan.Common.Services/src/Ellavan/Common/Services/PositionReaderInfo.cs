/*
 * Pairs a reader with an item's position so that item can be re-read by seeking there.
 */
using Ellavan.Common.Services.IO;

namespace Ellavan.Common.Services
{
    public class PositionReaderInfo<T> 
    {
        public IPositionalCollectionReader<T> PositionalCollectionReader { get; set; }
        public long Position { get; set; }
    }
}
