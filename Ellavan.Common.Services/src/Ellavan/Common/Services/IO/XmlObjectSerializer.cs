using System;
using System.IO;
using System.Xml.Serialization;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Serializer for objects as XML (XmlSerializer): public read-write properties and fields.
    /// Written from its callers (cookies and settings storages); the original is not in the tree.
    /// The XmlSerializer is built at first use (SettingsFileStorage makes one for every T, also one XML can't take).
    /// </summary>
    /// <typeparam name="T">Type of serialized object</typeparam>
    public class XmlObjectSerializer<T> : ISerializer<T>
    {
        private readonly Lazy<XmlSerializer> _serializer = new Lazy<XmlSerializer>(() => new XmlSerializer(typeof(T)));

        public void Serialize(Stream stream, T obj)
        {
            _serializer.Value.Serialize(stream, obj);
        }

        public T Deserialize(Stream stream)
        {
            return (T)_serializer.Value.Deserialize(stream);
        }
    }
}
