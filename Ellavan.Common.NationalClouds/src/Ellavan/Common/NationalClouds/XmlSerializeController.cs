/*
 * Generic XmlSerializer wrapper that turns XML from a stream, an XML string or a text reader into
 * SerializeType, and writes objects back out as XML. Every Load overload wraps its input in an
 * XmlTextReader and passes it to one private Load, so the reader settings are applied in one
 * place. Each call builds a fresh XmlSerializer for the type.
 */
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace Ellavan.Common.NationalClouds
{
    public static class XmlSerializeController<SerializeType>
    {
        public static SerializeType Load(Stream reader)
        {
            SerializeType serializeObject = default(SerializeType);
            using (XmlTextReader txtReader = new XmlTextReader(reader))
            {
                serializeObject = Load(txtReader);
            }
            return serializeObject;
        }

        /// <summary>
        /// The argument is XML content, not a file path.
        /// </summary>
        public static SerializeType Load(string xmlText)
        {
            SerializeType serializeObject = default(SerializeType);
            using (TextReader txtReader = new StringReader(xmlText))
            {
                serializeObject = Load(txtReader);
            }
            return serializeObject;
        }

        public static SerializeType Load(TextReader reader)
        {
            SerializeType serializeObject = default(SerializeType);
            using (XmlTextReader txtReader = new XmlTextReader(reader))
            {
                serializeObject = Load(txtReader);
            }
            return serializeObject;
        }

        private static SerializeType Load(XmlTextReader txtReader)
        {
            // Only whitespace marked significant, such as inside xml:space="preserve", is
            // reported. A null XmlResolver stops external references from being fetched.
            txtReader.WhitespaceHandling = WhitespaceHandling.Significant;
            txtReader.XmlResolver = null;
            XmlSerializer serializer = new XmlSerializer(typeof(SerializeType));
            SerializeType serializeObject = (SerializeType)serializer.Deserialize(txtReader);
            return serializeObject;
        }

        public static void Save(TextWriter writer, SerializeType serializeObject)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SerializeType));
            serializer.Serialize(writer, serializeObject);
        }

        public static string Save(SerializeType serializeObject)
        {
            // StringWriter reports UTF-16, so the returned text declares its encoding as utf-16.
            using (StringWriter writer = new StringWriter())
            {
                Save(writer, serializeObject);
                return writer.ToString();
            }
        }
    }
}
