/*
 * Writes an object to a stream and reads one back from a stream.
 */
using System.IO;

namespace Ellavan.Common.Services.IO
{
    public interface ISerializer<T>
    {
        void Serialize(Stream stream, T obj);
        T Deserialize(Stream stream);
    }
}
