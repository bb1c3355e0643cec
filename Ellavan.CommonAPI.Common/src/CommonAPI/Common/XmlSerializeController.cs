using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Ellavan.CommonAPI.Common
{
    /// <summary>
    /// Provides serialize / deserialize methods for 
    /// objects using XmlSerializer
    /// </summary>
    /// <typeparam name="SerializeType">Type of serialized object</typeparam>
    public static class XmlSerializeController<SerializeType>
    {
        /// <summary>
        /// Deserializes an object using stream
        /// </summary>
        /// <param name="reader">Stream with serialized object</param>
        /// <returns>Created object</returns>
        public static SerializeType Load(Stream reader)
        {
            // Disposing this reader also closes the given stream.
            using (var xmlTextReader = new XmlTextReader(reader))
            {
                return LoadFromXmlReader(xmlTextReader);
            }
        }

        /// <summary>
        /// Deserializes an object using xml text
        /// </summary>
        /// <param name="xmlText">Serialization xml</param>
        /// <returns>Created object</returns>
        public static SerializeType Load(string xmlText)
        {
            using (TextReader reader = new StringReader(xmlText))
            {
                return Load(reader);
            }
        }

        /// <summary>
        /// Deserialize an object
        /// </summary>
        /// <param name="reader">Text reader</param>
        /// <returns>Deserialized object</returns>
        public static SerializeType Load(TextReader reader)
        {
            // Disposing the XmlTextReader also closes the given TextReader, so callers cannot
            // reuse it afterwards.
            using (var xmlTextReader = new XmlTextReader(reader))
            {
                return LoadFromXmlReader(xmlTextReader);
            }
        }

        /// <summary>
        /// Deserializes an object using given <see name="XmlReader"/>
        /// </summary>
        /// <param name="xmlReader">Xml reader, it type must be <see name="XmlTextReader"/> or child.</param>
        /// <returns>Deserialized object</returns>
        /// <remarks>This overload method has specified by unique name, but not overloaded method, cause <see name="TextReader"/> based on <see name="XmlReader"/>.
        /// This overload accepts only child instances.</remarks>
        private static SerializeType LoadFromXmlReader(XmlTextReader xmlReader)
        {
            // Insignificant whitespace is dropped so indentation between elements is not reported
            // to the serializer.
            xmlReader.WhitespaceHandling = WhitespaceHandling.Significant;
            // With no resolver, external DTDs and entities are not fetched while parsing.
            xmlReader.XmlResolver = null;
            // A new serializer is built on every call; no instance is cached here.
            var serializer = new XmlSerializer(typeof(SerializeType));
            return (SerializeType)serializer.Deserialize(xmlReader);
        }
        /// <summary>
        /// Serialize an object to xml
        /// </summary>
        /// <param name="writer">Text writer</param>
        /// <param name="serializeObject">Object</param>
        public static void Save(TextWriter writer, SerializeType serializeObject)
        {
            var serializer = new XmlSerializer(typeof(SerializeType));
            serializer.Serialize(writer, serializeObject);
        }


        /// <summary>
        /// Save object to xml
        /// </summary>
        /// <param name="serializeObject">Serialize object</param>
        /// <returns></returns>
        public static string Save(SerializeType serializeObject)
        {
            // The result is UTF-16 text, so the XML declaration written by the serializer names
            // utf-16.
            var textWriter = new StringWriter();
            XmlSerializeController<SerializeType>.Save(textWriter, serializeObject);
            return textWriter.ToString();
        }

    }
}
