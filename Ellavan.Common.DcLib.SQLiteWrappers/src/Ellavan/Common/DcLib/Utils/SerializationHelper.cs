/*
 * Converts objects to and from XML strings using one DataContractSerializer per type T; parsing
 * returns false instead of throwing.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Ellavan.Common.DcLib.Utils
{
    public static class SerializationHelper<T>
    {
        /// <summary>
        /// Static in a generic class, so each closed T gets its own serializer instance.
        /// </summary>
        private static readonly DataContractSerializer _serializer = new DataContractSerializer(typeof(T));

        public static string Serialize(Object obj)
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                // The XmlWriter is disposed before the StringWriter is read so its buffered output
                // is flushed into the string.
                using (XmlWriter writer = XmlWriter.Create(stringWriter))
                {
                    _serializer.WriteObject(writer, obj);
                }

                return stringWriter.ToString();
            }
        }

        public static bool TryParse(String s, out T result)
        {
            result = default(T);

            if (String.IsNullOrEmpty(s))
                return false;

            try
            {
                using (StringReader stringReader = new StringReader(s))
                {
                    result = (T)_serializer.ReadObject(XmlReader.Create(stringReader));

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
