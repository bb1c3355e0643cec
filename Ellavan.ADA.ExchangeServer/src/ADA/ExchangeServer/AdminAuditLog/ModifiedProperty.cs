/*
 * One changed property of an audit event, serialized as Name, OldValue and NewValue XML
 * attributes, each defaulting to an empty string.
 */
using System.Xml.Serialization;

namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
    public class ModifiedProperty
    {
        [XmlAttribute]
        public string Name = string.Empty;

        [XmlAttribute("OldValue")]
        public string PreviousValue = string.Empty;

        [XmlAttribute("NewValue")]
        public string CurrentValue = string.Empty;

        public ModifiedProperty()
        {
        }
    }
}
