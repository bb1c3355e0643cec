using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Missing from the tree; written from its callers (101, 102) in the shape of 016's
    /// AuditLogEventXmlReader. Reads, one at a time, the events that XmlWriter&lt;T&gt; wrote as
    /// the elements under the document's root. A stream handed in stays open.
    /// </summary>
    public class XmlReader<T> : IDisposable
    {
        internal const string RootElementName = "Events";

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));

        private Stream stream;
        private readonly bool ownStream;
        private System.Xml.XmlReader reader;

        public XmlReader(string fileName)
            : this(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), true)
        {
        }

        public XmlReader(Stream stream)
            : this(stream, false)
        {
        }

        private XmlReader(Stream stream, bool ownStream)
        {
            this.stream = stream;
            this.ownStream = ownStream;
        }

        private System.Xml.XmlReader Reader
        {
            get { return this.reader ?? (this.reader = System.Xml.XmlReader.Create(this.stream)); }
        }

        /// <summary>
        /// The next event; default(T) at the end of the document, or when the stream holds no
        /// document. An event element that does not deserialize throws (it is consumed, so the
        /// next call goes on with the element after it).
        /// </summary>
        public T ReadEvent()
        {
            try
            {
                this.Reader.MoveToContent();
            }
            catch (XmlException)
            {
                return default(T);
            }

            while (this.Reader.NodeType != XmlNodeType.Element || this.Reader.Depth != 1)
            {
                if (!this.Reader.Read())
                    return default(T);
            }

            var element = XNode.ReadFrom(this.Reader) as XElement;
            if (element == null)
                return default(T);

            using (var elementReader = element.CreateReader())
                return (T)Serializer.Deserialize(elementReader);
        }

        /// <summary>
        /// As ReadEvent, but an event that cannot be read is handed out in error and skipped: the
        /// next event (or default(T) at the end) is returned. Broken XML ends the reading.
        /// </summary>
        public T SafeReadEvent(out Exception error)
        {
            error = null;
            while (true)
            {
                try
                {
                    return ReadEvent();
                }
                catch (InvalidOperationException ex)
                {
                    error = ex;
                }
                catch (XmlException ex)
                {
                    error = ex;
                    return default(T);
                }
            }
        }

        public void Dispose()
        {
            if (this.reader != null)
            {
                this.reader.Dispose();
                this.reader = null;
            }
            if (this.ownStream && this.stream != null)
            {
                this.stream.Dispose();
                this.stream = null;
            }
        }
    }
}
