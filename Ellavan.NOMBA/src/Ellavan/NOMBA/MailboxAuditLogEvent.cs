/*
 * Holds one mailbox audit log entry as an object that XmlSerializer can read and write. Scalar
 * facts about the operation, client and logon are written as XML attributes, while folders,
 * mailboxes and the lists of source items and folders are written as child elements. The nested
 * folder, mailbox and list fields start as new empty instances, so reading their members needs no
 * null check unless a setter stores null. GetExtendedInfo passes Identity and the mailbox Id to a
 * supplied parser and keeps the parsed result for later calls.
 */
namespace Ellavan.NOMBA {
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using EllaVanLib.NOMBA;
    using System;
    using System.Xml.Schema;
    using Ellavan.ADA.Powershell.Helper.MailboxAuditLog;
    using Ellavan.ADA.Powershell.Helper.MailboxAuditLog.IdentityParser;
    
    /// <summary>
    /// XmlSerializer needs a public parameterless constructor, and the implicit default constructor
    /// provides it.
    /// </summary>
    [Serializable()]
    public class MailboxAuditLogEvent {
        private MailboxItemType objectTypeField;

        private ChangeType operationField;

        private string operationResultField;

        private string logonTypeField;

        private bool externalAccessField;

        private OperationSingularType operationSingularTypeField;

        private string itemSubjectField;

        private string clientInfoStringField;

        private string clientIPAddressField;

        private string clientMachineNameField;

        private string clientProcessNameField;

        private string clientVersionField;

        private string internalLogonTypeField;

        private bool crossMailboxOperationField;

        private string logonUserDisplayNameField;

        private string logonUserSidField;

        /// <summary>
        /// Starts as an empty instance rather than null. If the XML has no Folder element, this
        /// empty object remains after deserialization.
        /// </summary>
        private MailboxAuditLogFolder folderField = new MailboxAuditLogFolder();

        private MailboxAuditLogFolder destinationFolderField = new MailboxAuditLogFolder();
        
        /// <summary>
        /// Starts as an empty list, so callers can add source items or enumerate the list without
        /// creating it first.
        /// </summary>
        private List<MailboxAuditLogSourceItem> sourceItemsField = new List<MailboxAuditLogSourceItem>();
        
        private List<MailboxAuditLogFolder> sourceFoldersField = new List<MailboxAuditLogFolder>();

        private string dirtyPropertiesField;

        private string originatingServerField;

        private DateTime lastAccessedField;

        private string identityField;

        private MailSendType operationSendTypeField;

        /// <summary>
        /// The Id of this mailbox is the second argument GetExtendedInfo passes to the parser. If
        /// the setter stores null, that call throws once Identity is non-empty.
        /// </summary>
        private Mailbox mailboxField = new Mailbox();

        private Mailbox destinationMailboxField = new Mailbox();

        /// <summary>
        /// Caches the parser result. Null means nothing has been parsed yet, or the parser returned
        /// null. As a private field it is left out of the XML.
        /// </summary>
        private AuditEventExtendedInfo extInfo = null;

        /// <summary>
        /// Returns null when Identity is null or empty, and the parser is not called. Otherwise the
        /// first call parses and caches the result, and later calls return that same object. For
        /// example, two calls with Identity "a" run Parse once. A null result is not cached, so the
        /// next call parses again. Once a result is cached, later changes to Identity or Mailbox,
        /// or a different parser, do not refresh it.
        /// </summary>
        public AuditEventExtendedInfo GetExtendedInfo(IIdentityParser identityParser)
        {
            return string.IsNullOrEmpty(Identity)
                ? null
                : extInfo ?? (extInfo = identityParser.Parse(Identity, this.Mailbox.Id));
        }
        
        /// <summary>
        /// Enum attributes are written as the enum member name, not its number.
        /// </summary>
        [XmlAttributeAttribute()]
        public MailboxItemType ObjectType {
            get {
                return this.objectTypeField;
            }
            set {
                this.objectTypeField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public ChangeType Operation {
            get {
                return this.operationField;
            }
            set {
                this.operationField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string OperationResult {
            get {
                return this.operationResultField;
            }
            set {
                this.operationResultField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string LogonType {
            get {
                return this.logonTypeField;
            }
            set {
                this.logonTypeField = value;
            }
        }
        
        /// <summary>
        /// A bool attribute is written as "true" or "false", and an absent attribute leaves it
        /// false on read.
        /// </summary>
        [XmlAttributeAttribute()]
        public bool ExternalAccess {
            get {
                return this.externalAccessField;
            }
            set {
                this.externalAccessField = value;
            }
        }
        
        /// <summary>
        /// Starts as an empty folder, like Folder, so a missing DestinationFolder element still
        /// leaves an object here.
        /// </summary>
        [XmlElementAttribute()]
        public MailboxAuditLogFolder DestinationFolder {
            get {
                return this.destinationFolderField;
            }
            set {
                this.destinationFolderField = value;
            }
        }
        
        [XmlElementAttribute()]
        public MailboxAuditLogFolder Folder {
            get {
                return this.folderField;
            }
            set {
                this.folderField = value;
            }
        }
        
        /// <summary>
        /// Holds a single operation kind, kept beside the ChangeType value in Operation.
        /// </summary>
        [XmlAttributeAttribute()]
        public OperationSingularType OperationSingularType {
            get {
                return this.operationSingularTypeField;
            }
            set {
                this.operationSingularTypeField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string ItemSubject {
            get {
                return this.itemSubjectField;
            }
            set {
                this.itemSubjectField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string ClientInfoString {
            get {
                return this.clientInfoStringField;
            }
            set {
                this.clientInfoStringField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string ClientIPAddress {
            get {
                return this.clientIPAddressField;
            }
            set {
                this.clientIPAddressField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string ClientMachineName {
            get {
                return this.clientMachineNameField;
            }
            set {
                this.clientMachineNameField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string ClientProcessName {
            get {
                return this.clientProcessNameField;
            }
            set {
                this.clientProcessNameField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string ClientVersion {
            get {
                return this.clientVersionField;
            }
            set {
                this.clientVersionField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string InternalLogonType {
            get {
                return this.internalLogonTypeField;
            }
            set {
                this.internalLogonTypeField = value;
            }
        }
        
        /// <summary>
        /// Missing from the XML, this attribute reads back as false, the same as an explicit
        /// "false".
        /// </summary>
        [XmlAttributeAttribute()]
        public bool CrossMailboxOperation {
            get {
                return this.crossMailboxOperationField;
            }
            set {
                this.crossMailboxOperationField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string LogonUserDisplayName {
            get {
                return this.logonUserDisplayNameField;
            }
            set {
                this.logonUserDisplayNameField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string LogonUserSid {
            get {
                return this.logonUserSidField;
            }
            set {
                this.logonUserSidField = value;
            }
        }
        
        /// <summary>
        /// XmlElement on a list writes each item as its own repeated SourceItems element directly
        /// under the event, with no wrapping element. Reading collects those repeated elements back
        /// into the list.
        /// </summary>
        [XmlElementAttribute()]
        public List<MailboxAuditLogSourceItem> SourceItems {
            get {
                return this.sourceItemsField;
            }
            set {
                this.sourceItemsField = value;
            }
        }
        
        /// <summary>
        /// Uses the same flattened layout as SourceItems, so each folder appears as a separate
        /// SourceFolders element.
        /// </summary>
        [XmlElementAttribute()]
        public List<MailboxAuditLogFolder> SourceFolders
        {
            get
            {
                return this.sourceFoldersField;
            }
            set
            {
                this.sourceFoldersField = value;
            }
        }
        
        /// <summary>
        /// Excluded from XML, so a value set here is lost after a serialize and deserialize round
        /// trip.
        /// </summary>
        [XmlIgnoreAttribute()]
        public string DirtyProperties {
            get {
                return this.dirtyPropertiesField;
            }
            set {
                this.dirtyPropertiesField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string OriginatingServer {
            get {
                return this.originatingServerField;
            }
            set {
                this.originatingServerField = value;
            }
        }
        
        /// <summary>
        /// Its Id is combined with Identity inside GetExtendedInfo. Replacing the mailbox after the
        /// first parse does not change the cached result.
        /// </summary>
        [XmlElementAttribute()]
        public Mailbox Mailbox {
            get {
                return this.mailboxField;
            }
            set {
                this.mailboxField = value;
            }
        }
        
        [XmlElementAttribute()]
        public Mailbox DestinationMailbox {
            get {
                return this.destinationMailboxField;
            }
            set {
                this.destinationMailboxField = value;
            }
        }
        
        /// <summary>
        /// Written as an xs:dateTime attribute. A missing attribute leaves DateTime.MinValue.
        /// </summary>
        [XmlAttributeAttribute()]
        public System.DateTime LastAccessed {
            get {
                return this.lastAccessedField;
            }
            set {
                this.lastAccessedField = value;
            }
        }
        
        /// <summary>
        /// The only input that decides whether GetExtendedInfo parses at all. Null or empty means
        /// no extended info is returned.
        /// </summary>
        [XmlAttributeAttribute()]
        public string Identity {
            get {
                return this.identityField;
            }
            set {
                this.identityField = value;
            }
        }
        
        /// <summary>
        /// Like the other enum attributes, reading fails if the attribute holds a name that is not
        /// a member of MailSendType.
        /// </summary>
        [XmlAttributeAttribute()]
        public MailSendType OperationSendType {
            get {
                return this.operationSendTypeField;
            }
            set {
                this.operationSendTypeField = value;
            }
        }
    }
}
