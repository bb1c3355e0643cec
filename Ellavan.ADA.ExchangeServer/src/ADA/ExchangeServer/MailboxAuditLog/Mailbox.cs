/*
 * Mailbox identity for audit XML: Id and OwnerSid are written as child elements, OwnerUpn and
 * ResolvedOwnerName as attributes.
 */
using System;
using System.Xml.Serialization;

namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    [Serializable]
    public class Mailbox
    {
        [XmlElement]
        public Guid Id { get; set; }

        [XmlElement]
        public string OwnerSid { get; set; }

        [XmlAttribute]
        public string OwnerUpn { get; set; }

        [XmlAttribute]
        public string ResolvedOwnerName { get; set; }
    }
}
