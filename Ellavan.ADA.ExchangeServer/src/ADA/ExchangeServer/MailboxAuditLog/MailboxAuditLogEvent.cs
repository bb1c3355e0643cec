/*
 * Describes one mailbox audit log event as XmlSerializer writes and reads it under the root
 * element Event. Most scalar values are XML attributes, while folders, mailboxes and source lists
 * are child elements that each start non-null. Operation holds an EventType, whose newer names are
 * aliases of the et-prefixed values. ExtInfo is not serialized; it is parsed on demand from
 * Identity and the mailbox Id and then cached.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    [Serializable]
    [XmlRoot("Event")]
    public class MailboxAuditLogEvent
    {
        /// <summary>
        /// Members after etCopy count up from 0, so etMailboxLogin is 9; XmlSerializer writes the
        /// member name, not the number, into the Operation attribute.
        /// </summary>
        public enum EventType
        {
            etCopy = 0,
            etMessageCreate,
            etFolderOpen,
            etDelete,
            etMessageOpen,
            etMove,
            etSendAs,
            etSendOnBehalf,
            etMessageUpdate,
            etMailboxLogin,

            // The newer names (114's converter) of the same events: each stands for the value
            // that MailboxAuditLogOperationParser gives the Exchange operation of that name. They
            // are left out of XML, so the files keep the names above.
            [XmlIgnore] Copy = etCopy,
            /// <summary>
            /// Aliases share values, so MessageBind equals etMessageOpen (4), and code may compare
            /// either name against Operation.
            /// </summary>
            [XmlIgnore] MessageBind = etMessageOpen,
            [XmlIgnore] FolderAccessed = etFolderOpen,
            [XmlIgnore] HardDelete = etDelete,
            [XmlIgnore] Create = etMessageCreate,
            [XmlIgnore] Move = etMove,
            [XmlIgnore] SendAsDelegate = etSendAs,
            [XmlIgnore] SendAzureAdOnlyAsUser = etSendOnBehalf,
            [XmlIgnore] Update = etMessageUpdate,
            [XmlIgnore] MailboxLogin = etMailboxLogin
        };

        /// <summary>
        /// Nested objects and lists start as empty instances, so their getters return non-null
        /// unless a caller sets null.
        /// </summary>
        private MailboxAuditLogFolder folder = new MailboxAuditLogFolder();
        private MailboxItemType type;
        private EventType operation;
        private string operationResult;
        private string logonType;
        private bool externalAccess;
        private string logonUserResolvedName;
        private MailboxAuditLogFolder destinationFolder = new MailboxAuditLogFolder();
        private string subject;
        private string clientInfoString;
        private string clientIPAddress;
        private string clientMachineName;
        private string clientProcessName;
        private string clientVersion;
        private string internalLogonType;
        private bool crossMailboxOperation;
        private string logonUserDisplayName;
        private string logonUserSid;
        private List<MailboxAuditLogSourceItem> sourceItems = new List<MailboxAuditLogSourceItem>();
        private List<MailboxAuditLogFolder> sourceFolders = new List<MailboxAuditLogFolder>();
        private string dirtyProperties;
        private string originatingServer;
        private Mailbox mailbox = new Mailbox();
        private Mailbox destinationMailbox = new Mailbox();
        private DateTime lastAccessed;
        private string identity;
        /// <summary>
        /// Cache for ExtInfo; it stays null until the first read with a non-empty Identity.
        /// </summary>
        private AuditEventExtendedInfo extInfo = null;

        [XmlIgnore]
        public AuditEventExtendedInfo ExtInfo
        {
            get
            {
                // Without an Identity there is nothing to parse: null is returned and nothing is
                // cached, so a later Identity still gets parsed.
                if (string.IsNullOrEmpty(this.Identity))
                    return null;
                else if (extInfo == null)
                {
                    // Parsed only once; changing Identity or Mailbox.Id afterwards does not
                    // refresh the cached value.
                    extInfo = AuditDataParser.ParseAuditEventInfo(this.Identity, this.Mailbox.Id);
                }

                return extInfo;
            }
        }

        [XmlAttribute]
        public MailboxItemType ObjectType { get { return type; } set { type = value; } }
        [XmlAttribute]
        public EventType Operation { get { return operation; } set { operation = value; } }
        [XmlAttribute]
        public string OperationResult { get { return operationResult; } set { operationResult = value; } }
        [XmlAttribute]
        public string LogonType { get { return logonType; } set { logonType = value; } }
        [XmlAttribute]
        public bool ExternalAccess { get { return externalAccess; } set { externalAccess = value; } }

        [XmlAttribute]
        public string MailboxResolvedOwnerName { get { return logonUserResolvedName; } set { logonUserResolvedName = value; } }
        [XmlElement]
        public MailboxAuditLogFolder DestinationFolder { get { return destinationFolder; } set { destinationFolder = value; } }
        [XmlElement]
        public MailboxAuditLogFolder Folder { get { return folder; } set { folder = value; } }
        [XmlAttribute]
        public string ItemSubject { get { return subject; } set { subject = value; } }
        [XmlAttribute]
        public string ClientInfoString { get { return clientInfoString; } set { clientInfoString = value; } }
        [XmlAttribute]
        public string ClientIPAddress { get { return clientIPAddress; } set { clientIPAddress = value; } }
        [XmlAttribute]
        public string ClientMachineName { get { return clientMachineName; } set { clientMachineName = value; } }
        [XmlAttribute]
        public string ClientProcessName { get { return clientProcessName; } set { clientProcessName = value; } }
        [XmlAttribute]
        public string ClientVersion { get { return clientVersion; } set { clientVersion = value; } }
        [XmlAttribute]
        public string InternalLogonType { get { return internalLogonType; } set { internalLogonType = value; } }
        [XmlAttribute]
        public bool CrossMailboxOperation { get { return crossMailboxOperation; } set { crossMailboxOperation = value; } }
        [XmlAttribute]
        public string LogonUserDisplayName { get { return logonUserDisplayName; } set { logonUserDisplayName = value; } }
        [XmlAttribute]
        public string LogonUserSid { get { return logonUserSid; } set { logonUserSid = value; } }
        [XmlElement]
        public List<MailboxAuditLogSourceItem> SourceItems { get { return sourceItems; } set { sourceItems = value; } }
        [XmlElement]
        public List<MailboxAuditLogFolder> SourceFolders { get { return sourceFolders; } set { sourceFolders = value; } }
        /// <summary>
        /// Kept in memory only; a round trip through XML loses this value.
        /// </summary>
        [XmlIgnore]
        public string DirtyProperties { get { return dirtyProperties; } set { dirtyProperties = value; } }
        [XmlAttribute]
        public string OriginatingServer { get { return originatingServer; } set { originatingServer = value; } }

        [XmlElement]
        public Mailbox Mailbox { get { return mailbox; } set { mailbox = value; } }
        [XmlElement]
        public Mailbox DestinationMailbox { get { return destinationMailbox; } set { destinationMailbox = value; } }
        /// <summary>
        /// XmlSerializer writes this as an xs:dateTime attribute string.
        /// </summary>
        [XmlAttribute]
        public DateTime LastAccessed { get { return lastAccessed; } set { lastAccessed = value; } }
        /// <summary>
        /// Also the input that ExtInfo parses.
        /// </summary>
        [XmlAttribute]
        public string Identity { get { return identity; } set { identity = value; } }
    }
}
