/*
 * Converts a value of any type to XML bytes and back with XmlSerializer, each call building a
 * serializer for the requested type and using an in-memory stream, so Deserialize<T> can read what
 * Serialize<T> wrote when given the same T.
 */
using System.IO;
using System.Xml.Serialization;

namespace Ellavan.ADA.StateInTimeDataProvider
{
    public static class SerializeHelper
    {
        /// <summary>
        /// The bytes are copied out with ToArray before the stream is disposed, so the returned
        /// array stays usable.
        /// </summary>
        public static byte[] Serialize<T>(T dataObject)
        {
            byte[] toReturn = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                XmlSerializer xml = new XmlSerializer(typeof(T));
                xml.Serialize(memoryStream, dataObject);
                byte[] target = memoryStream.ToArray();
                toReturn = target;
            }

            return toReturn;
        }

        public static T Deserialize<T>(byte[] array)
        {
            T toReturn = default(T);
            using (MemoryStream stream = new MemoryStream(array))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                var target = (T)xmlSerializer.Deserialize(stream);
                toReturn = target;
            }
            return toReturn;
        }
    }
}
