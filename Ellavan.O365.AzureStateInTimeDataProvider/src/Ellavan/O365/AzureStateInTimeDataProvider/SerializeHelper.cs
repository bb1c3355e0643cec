/*
 * Converts an object to XML bytes and back with XmlSerializer, using the generic type T on both
 * ends. Bytes written for one T read back only as that same shape.
 */
using System.IO;
using System.Xml.Serialization;

namespace Ellavan.O365.AzureStateInTimeDataProvider
{
    public static class SerializeHelper
    {
        public static byte[] Serialize<T>(T dataObject)
        {
            byte[] result = null;
            using (var memoryStream = new MemoryStream())
            {
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(memoryStream, dataObject);
                // ToArray returns the whole written buffer whatever the stream position is.
                byte[] array = memoryStream.ToArray();
                result = array;
            }
            return result;
        }



        public static T Deserialize<T>(byte[] array)
        {
            T result = default(T);
            // A null array makes the MemoryStream constructor throw ArgumentNullException.
            using (var memoryStream = new MemoryStream(array))
            {
                var serializer = new XmlSerializer(typeof(T));
                T deserialized = (T)serializer.Deserialize(memoryStream);
                result = deserialized;
            }
            return result;
        }

    }
}
