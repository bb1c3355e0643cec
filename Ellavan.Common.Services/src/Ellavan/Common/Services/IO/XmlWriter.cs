using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Missing from the tree; written from its callers (101, 102) in the shape of 016's
    /// AuditLogEventXmlWriter. Writes events of type T as elements of one "Events" document. The
    /// document is started when the writer is made and closed on Dispose, so a writer disposed
    /// with nothing written leaves a valid empty document. A stream handed in stays open.
    /// </summary>
    public class XmlWriter<T> : IDisposable
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));
        private static readonly XmlSerializerNamespaces NoNamespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });

        private System.Xml.XmlWriter writer;

        public XmlWriter(string path)
            : this(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read), true)
        {
        }

        public XmlWriter(Stream stream)
            : this(stream, false)
        {
        }

        private XmlWriter(Stream stream, bool ownStream)
        {
            this.writer = System.Xml.XmlWriter.Create(stream, new XmlWriterSettings
            {
                CloseOutput = ownStream,
                Indent = true,
                Encoding = new UTF8Encoding(false)
            });
            this.writer.WriteStartDocument();
            this.writer.WriteStartElement(XmlReader<T>.RootElementName);
        }

        public void Write(T item)
        {
            Serializer.Serialize(this.writer, item, NoNamespaces);
        }

        public void Dispose()
        {
            if (this.writer != null)
            {
                this.writer.WriteEndElement();
                this.writer.WriteEndDocument();
                this.writer.Close();
                this.writer = null;
            }
        }
    }
}
