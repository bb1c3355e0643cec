/*
 * Adapts a BinaryFormatter to ISerializer<T>, writing or reading one object per call at the
 * stream's current position. The binder constructor lets a SerializationBinder choose the types
 * loaded when deserializing.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Default serializer for binary objects.
    /// </summary>
    /// <typeparam name="T">Type of serialized object</typeparam>
    public class BinarySerializer<T> : ISerializer<T>
    {
        private BinaryFormatter _serializer;

        public BinarySerializer() 
        {
            Initialize(new BinaryFormatter());
        }

        public BinarySerializer(SerializationBinder binder) 
        {
            Initialize(new BinaryFormatter {Binder = binder});
        }

        public BinaryFormatter Serializer
        {
            get { return _serializer; }
        }

        private void Initialize(BinaryFormatter serializer)
        {
            _serializer = serializer;
        }

        public void Serialize(Stream stream, T obj)
        {
            Serializer.Serialize(stream, obj);
        }

        public T Deserialize(Stream stream)
        {
            // The cast throws InvalidCastException if the stream holds an object of another type.
            return (T)Serializer.Deserialize(stream);
        }
    }
}
