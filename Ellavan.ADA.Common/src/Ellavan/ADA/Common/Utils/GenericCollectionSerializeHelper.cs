/*
 * Writes a sequence of T as child elements under one named wrapper element, and reads such a
 * wrapper back into a list. One XmlSerializer is shared per closed type T. ReadXml leaves the
 * reader after the wrapper's end tag, or on the first child whose name does not match T.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.Utils
{
    public static class GenericCollectionSerializeHelper<T>
    {
        /// <summary>
        /// Static in a generic class, so each T gets its own serializer, built once.
        /// </summary>
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(T));

        public static void WriteXml(XmlWriter writer, IEnumerable<T> collection, string collectionName)
        {
            ThrowHelper.ThrowIfNull(writer, "writer");
            ThrowHelper.ThrowIfNull(collection, "collection");
            ThrowHelper.ThrowIfNullOrEmpty(collectionName, "collectionName");

            writer.WriteStartElement(collectionName);

            foreach (T item in collection)
            {
                serializer.Serialize(writer, item);
            }

            writer.WriteEndElement();
        }

        public static List<T> ReadXml(XmlReader reader, string collectionName)
        {
            ThrowHelper.ThrowIfNull(reader, "reader");
            ThrowHelper.ThrowIfNullOrEmpty(collectionName, "collectionName");

            List<T> result = new List<T>();

            string localName = typeof(T).Name;

            reader.MoveToContent();
            // Captured before ReadStartElement moves past the tag: an empty "<name/>" has no end
            // tag to consume, so the empty list returns at once.
            bool isEmptyCollection = reader.IsEmptyElement;
            // Throws XmlException when the current element is not named collectionName.
            reader.ReadStartElement(collectionName);
            if (isEmptyCollection)
                return result;
            // Items are read while the child's local name equals typeof(T).Name, ignoring case;
            // each Deserialize moves past one item, and MoveToContent skips whitespace before the
            // next.
            while (reader.NodeType != XmlNodeType.EndElement &&
                   0 == string.Compare(reader.LocalName, localName, true))
            {
                T item = (T)serializer.Deserialize(reader);
                result.Add(item);
                reader.MoveToContent();
            }

            // The end tag is consumed only if the loop stopped on it; if it stopped on an
            // unmatched element, the reader stays there.
            if (reader.NodeType == XmlNodeType.EndElement)
                reader.ReadEndElement();

            return result;
        }
    }
}
