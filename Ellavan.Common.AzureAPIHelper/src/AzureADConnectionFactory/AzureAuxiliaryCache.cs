// Written from its callers (AzureAuxiliaryCacheHelper, FileCacheUtils): the file cache of tenant
// and application ids, one record per normalized key, kept as XML.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    public partial class AzureAuxiliaryCacheHelper
    {
        /// <summary>Name of the global lock that reads and writes of the cache file share.</summary>
        private const string FILE_CACHE_LOCK = "Ellavan.Common.AzureApiHelper.AzureAuxiliaryCache";
    }

    /// <summary>
    /// Records by key. XmlSerializer cannot write a dictionary, so each record is written as an
    /// Entry element holding its key and the record's fields.
    /// </summary>
    [Serializable]
    [XmlRoot("AzureAuxiliaryCache")]
    public class AzureAuxiliaryCache : Dictionary<string, AzureAuxiliaryCacheRecord>, IXmlSerializable
    {
        private static readonly XmlSerializer RecordSerializer = new XmlSerializer(typeof(AzureAuxiliaryCacheRecord), new XmlRootAttribute("Record"));

        public AzureAuxiliaryCache()
        {
        }

        protected AzureAuxiliaryCache(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
            {
                return;
            }

            while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Entry")
            {
                string key = reader.GetAttribute("Key");
                reader.ReadStartElement("Entry");
                this[key] = (AzureAuxiliaryCacheRecord)RecordSerializer.Deserialize(reader);
                reader.ReadEndElement();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var pair in this)
            {
                writer.WriteStartElement("Entry");
                writer.WriteAttributeString("Key", pair.Key);
                RecordSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
            }
        }
    }
}
