/*
 * Carries the folder path, id and subject of a source item as three independent strings, each
 * written as an XML attribute by XmlSerializer. Any of them may be null, and XmlSerializer then
 * omits that attribute.
 */
using System;
using System.Xml.Serialization;

namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    [Serializable]
    public class MailboxAuditLogSourceItem
    {
        [XmlAttribute]
        public String SourceItemFolderPathName
        {
            get { return m_SourceItemFolderPathName; }
            set { m_SourceItemFolderPathName = value; }
        }

        [XmlAttribute]
        public String SourceItemId
        {
            get { return m_SourceItemId; }
            set { m_SourceItemId = value; }
        }

        [XmlAttribute]
        public String SourceItemSubject
        {
            get { return m_SourceItemSubject; }
            set { m_SourceItemSubject = value; }
        }

        private string m_SourceItemFolderPathName;
        private string m_SourceItemId;
        private string m_SourceItemSubject;
    }
}
