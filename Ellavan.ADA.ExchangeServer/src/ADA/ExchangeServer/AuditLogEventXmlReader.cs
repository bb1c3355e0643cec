using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Ellavan.ADA.ExchangeServer
{
    /// <summary>
    /// Represents an object that can read audit log events from a single xml file. 
    /// </summary>
    /// <typeparam name="T">The type of log event.</typeparam>
    public class AuditLogEventXmlReader<T> : System.IDisposable
    {
        private System.IO.Stream stream;
        private System.Xml.XmlReader reader;
        private bool ownStream;
        private XmlSerializer serializer = new XmlSerializer(typeof(T));

        protected AuditLogEventXmlReader(System.IO.Stream stream, bool ownStream)
        {
            this.stream = stream;
            this.ownStream = ownStream;
        }

        private System.Xml.XmlReader Reader { get { return this.reader ?? (this.reader = System.Xml.XmlReader.Create(this.stream)); } }

        /// <summary>
        /// Reads event from the underlying stream.
        /// </summary>
        /// <returns>The event from the underlying stream.</returns>
        public T ReadEvent()
        {
            XElement doc = null;

            try
            {
                this.Reader.MoveToContent();
            }
            catch (System.Xml.XmlException)
            {
                return default(T);
            }

            while (Reader.NodeType != XmlNodeType.Element || Reader.Name != "Event")
            {
                if (this.Reader.Read())
                    continue;
                return default(T);
            }

            doc = (XElement.ReadFrom(this.Reader) as XElement);
            if (doc == null)
                return default(T);
            return (T)this.serializer.Deserialize(doc.CreateReader());
        }

        /// <inheritdoc />
        public void Dispose()
        {
            if (this.ownStream && this.stream != null)
            {
                this.stream.Dispose();
                this.stream = null;
            }
        }
    }
}
