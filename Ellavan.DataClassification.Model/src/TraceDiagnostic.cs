/*
 * Diagnostic settings read from XML: trace level and memory retention.
 */
using System.Xml.Serialization;

namespace Ellavan.DataClassification
{
    public class TraceDiagnostic
    {
        /// <summary>
        /// In XML, this value is written as the TraceLevel member name.
        /// </summary>
        [XmlElement(ElementName = "TraceLevel")]
        public TraceLevel TraceLevel { get; set; }

        [XmlElement(ElementName = "MemoryRetention")]
        public MemoryRetention MemoryRetention { get; set; }
    }
}
