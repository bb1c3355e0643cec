using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Ellavan.ADA.ExchangeServer
{
    /// <summary>
    /// Represents an object that can write audit log events of type <typeparamref name="T"/> to a single XML file.
    /// </summary>
    /// <typeparam name="T">The type of log event.</typeparam>
    public class AuditLogEventXmlWriter<T> : System.IDisposable
    {
        private XmlWriter writer;
        private bool firstWrite;

        protected AuditLogEventXmlWriter(Stream stream, bool ownStream)
        {
            var settings = new XmlWriterSettings()
            {
                CloseOutput = ownStream,
                Indent = true,
                Encoding = Encoding.UTF8
            };
            this.writer = XmlWriter.Create(stream, settings);
        }

        /// <summary>
        /// Writes audit log events the underlying stream. 
        /// </summary>
        /// <param name="events">The audit log events to write.</param>
        public void Write(IEnumerable<T> events)
        {
            if (!firstWrite)
            {
                this.writer.WriteStartDocument();
                this.writer.WriteStartElement("AdminAuditLogEvents");

                this.firstWrite = true;
            }

            foreach (var evt in events)
            {
                WriteEvent(this.writer, evt);
            }
        }

        /// <summary>
        /// Writes audit log event the underlying stream. 
        /// </summary>
        /// <param name="evt">The audit log event to write.</param>
        public void Write(T evt)
        {
            this.Write(new[] { evt });
        }

        private static void WriteEvent(XmlWriter writer, T evt)
        {
            writer.WriteRaw(SerializeEvent(evt));
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            if (this.writer != null)
            {
                if (this.firstWrite)
                {
                    this.writer.WriteEndElement();
                    this.writer.WriteEndDocument();
                }
                this.writer.Close();
                this.writer = null;
            }
        }

        private static string SerializeEvent(T evt)
        {
            var ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            var settings = new XmlWriterSettings()
            {
                Indent = true,
                OmitXmlDeclaration = true
            };

            using (var stringWriter = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(stringWriter, settings))
                {
                    serializer.Serialize(xmlWriter, evt, ns);
                    return stringWriter.ToString();
                }
            }
        }
    }
}
