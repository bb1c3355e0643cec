using System.IO;
using System.Runtime.Serialization.Json;

namespace Ellavan.Common.Services.IO.Serialization.Json
{
    /// <summary>
    /// Missing from the tree; written from its caller (102's membership collection metadata file).
    /// The whole stream holds one object as JSON.
    /// </summary>
    public class JsonStreamSerializer<T> : ISerializer<T>
    {
        private readonly DataContractJsonSerializer _serializer = new DataContractJsonSerializer(typeof(T));

        public void Serialize(Stream stream, T obj)
        {
            _serializer.WriteObject(stream, obj);
        }

        public T Deserialize(Stream stream)
        {
            return (T)_serializer.ReadObject(stream);
        }
    }
}
