/*
 * Holds an item touched by a mailbox audit operation: its id, subject, Internet message id, record
 * flag and parent folder.
 */
namespace Ellavan.O365.AzureAd.ManagementApi
{
    public class AffectedItem
    {
        private string m_Id;
        private string m_Subject;
        private string m_InternetMessageId;
        private bool m_IsRecord;
        /// <summary>
        /// ParentFolder starts as a new MailboxAuditLogFolder rather than null, so reading it on a
        /// new instance gives an object. The setter still accepts null.
        /// </summary>
        private MailboxAuditLogFolder m_ParentFolder = new MailboxAuditLogFolder();

        public string Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }
        public string Subject
        {
            get { return m_Subject; }
            set { m_Subject = value; }
        }
        public string InternetMessageId
        {
            get { return m_InternetMessageId; }
            set { m_InternetMessageId = value; }
        }
        public bool IsRecord
        {
            get { return m_IsRecord; }
            set { m_IsRecord = value; }
        }
        public MailboxAuditLogFolder ParentFolder
        {
            get { return m_ParentFolder; }
            set { m_ParentFolder = value; }
        }
    }
}
