/*
 * Collects the SIT status for a data source: an overall state with its time, plus one entry per
 * session. Only SitSessions is serialized, under a SitStatuses root.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ellavan.DataClassification
{
    [XmlRoot("SitStatuses", Namespace = null, IsNullable = false)]
    public class SitSessionStatusConfiguration
    {
        public SitSessionStatusConfiguration()
        {
            // Starts as Undefined, so an object the reader never fills reports no known state.
            Status = SitState.Undefined;
        }

        [XmlIgnore]
        public SitState Status { get; set; }

        [XmlIgnore]
        public DateTime? StatusDateTime { get; set; }

        [XmlArrayItem("SitSessionStatus"), XmlArray("SitSessions")]
        public List<SitSessionStatus> SitSessions { get; set; }
    }
}
