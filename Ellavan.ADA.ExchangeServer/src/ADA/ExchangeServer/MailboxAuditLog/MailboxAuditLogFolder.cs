/*
 * Holds a folder's Id and PathName as plain strings, written as XML attributes when serialized;
 * the converter fills one for the event's folder and one for the destination folder.
 */
using System;
using System.Xml.Serialization;

namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    [Serializable]
    public class MailboxAuditLogFolder
    {
        [XmlAttribute]
        public String Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        [XmlAttribute]
        public String PathName
        {
            get { return m_PathName; }
            set { m_PathName = value; }
        }

        private string m_Id;
        private string m_PathName;
    }
}
