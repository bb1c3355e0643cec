/*
 * Converts T objects to and from XML through one XmlSerializer per type argument. Save returns the
 * XML as a string, and Load reads it from a stream, keeping significant whitespace.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Ellavan.PELVEVO.Helper
{
    public static class XmlSerializeController<T>
    {
        private static readonly XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

        public static string Save(T serializeObject)
        {
            using (TextWriter reader = new StringWriter())
            {
                Serialize(reader, serializeObject);
                return reader.ToString();
            }
        }

        public static T Load(Stream reader)
        {
            using (var xtr = new XmlTextReader(reader))
            {
                return Deserialize(xtr);
            }
        }

        private static void Serialize(TextWriter reader, T value)
        {
            var xsn = new XmlSerializerNamespaces();
            // An empty prefix and namespace pair stops the default xsi and xsd declarations from
            // being written on the root element.
            xsn.Add(string.Empty, string.Empty);

            xmlSerializer.Serialize(reader, value, xsn);
        }

        private static T Deserialize(XmlTextReader reader)
        {
            // A null resolver keeps external entities and DTDs from being fetched.
            reader.XmlResolver = null;
            reader.WhitespaceHandling = WhitespaceHandling.Significant; //save \r\n in xml
            return (T)xmlSerializer.Deserialize(reader);
        }
    }
}
