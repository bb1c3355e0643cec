/*
 * XML root SearchResults; each repeated Event child is read into Events as an AdminAuditLogEvent.
 */
#region Usings

using System.Collections.Generic;
using System.Xml.Serialization;

#endregion

namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
    [XmlRoot("SearchResults")]
    public class AdminAuditLogResult
    {
        [XmlElement("Event")]
        public List<AdminAuditLogEvent> Events = new List<AdminAuditLogEvent>(); 
    }
}
