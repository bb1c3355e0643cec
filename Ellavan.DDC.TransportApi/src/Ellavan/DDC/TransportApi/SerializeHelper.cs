namespace Ellavan.DDC.TransportApi
{
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// Provides utility methods for serialization and deserialization of objects using XML.
    /// </summary>
    public static class SerializeHelper
    {
        /// <summary>
        /// Serializes an object to an XML-formatted byte array.
        /// </summary>
        /// <typeparam name="T">The type of object to serialize.</typeparam>
        /// <param name="dataObject">The object to serialize.</param>
        /// <returns>A byte array containing the serialized object data.</returns>
        public static byte[] Serialize<T>( T dataObject )
        {
            using ( var stream = new MemoryStream() )
            {
                var serializer = new XmlSerializer(typeof(T));
                // This writes the whole XML document, including its declaration, into the stream.
                serializer.Serialize(stream, dataObject);

                // ToArray copies only the bytes written, not the stream's unused buffer capacity.
                var array = stream.ToArray();
                return array;
            }
        }

        /// <summary>
        /// Deserializes an XML-formatted byte array to an object of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of object to deserialize.</typeparam>
        /// <param name="array">The byte array containing serialized object data.</param>
        /// <returns>The deserialized object instance.</returns>
        public static T Deserialize<T>( byte[] array )
        {
            // The stream reads the array without copying it. A null array throws here.
            using ( var stream = new MemoryStream(array) )
            {
                var serializer = new XmlSerializer(typeof(T));
                // The serializer is built for T, so the object it returns is cast straight to T.
                var dataObject = (T)serializer.Deserialize(stream);
                return dataObject;
            }
        }
    }
}
