/*
 * Wraps the stream in a BinaryStreamReader, layers a BinaryRecordReader over it, and returns the
 * root instance that the record reader builds.
 */
using System.IO;

namespace Ellavan.Common.Services.Serialization.Deserialized
{
    public class BinaryDeserializer
    {
        public DeserializedInstance Deserialize(Stream stream)
        {
            BinaryRecordReader reader = new BinaryRecordReader(new BinaryStreamReader(stream));
            return reader.Deserialize();
        }
    }
}
