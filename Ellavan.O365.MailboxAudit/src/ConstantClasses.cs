// Lost from the tree (constant and hidden-resource classes); written from their callers in this
// part. Names of node types, attributes and change properties stand as their own text (the
// stand-in rule: their values are in no file), as 111's Conveyor/AuditCore/NodeNames does. Trace
// and notice texts are plain, with the placeholders their callers fill.
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.AuditCoreHelpers.Constants
{
    /// <summary>Attribute names of a change node (MailboxAuditChangeToNodeConverter, SubjectToNodeConverter).</summary>
    internal static class FieldNames
    {
        internal const string AccountName = "AccountName";
        internal const string ActionType = "ActionType";
        internal const string AuditItemType = "AuditItemType";
        internal const string AuditItemValue = "AuditItemValue";
        internal const string AuditSystemGuid = "AuditSystemGuid";
        internal const string CollectingProductId = "CollectingProductId";
        internal const string DuplicateId = "DuplicateId";
        internal const string EventTime = "EventTime";
        internal const string ManagedObjectDisplayName = "ManagedObjectDisplayName";
        internal const string ManagedObjectGuid = "ManagedObjectGuid";
        internal const string NetworkParametersMacAddress = "NetworkParametersMacAddress";
        internal const string NetworkParametersWorkstation = "NetworkParametersWorkstation";
        internal const string NewValue = "NewValue";
        internal const string ObjectModificationTime = "ObjectModificationTime";
        internal const string ObjectPath = "ObjectPath";
        internal const string ObjectType = "ObjectType";
        internal const string OldValue = "OldValue";
        internal const string OriginatingServer = "OriginatingServer";
        internal const string PropertyName = "PropertyName";
        internal const string PropertyNameInternal = "PropertyNameInternal";
        internal const string PropertyValue = "PropertyValue";
    }

    /// <summary>Node types of a change node and its children.</summary>
    internal static class NodeTypeNames
    {
        internal const string AdditionalCharacteristic = "AdditionalCharacteristic";
        internal const string BinaryChange = "BinaryChange";
        internal const string Change = "Change";
        internal const string NetworkAction = "NetworkAction";
        internal const string ObjectProperties = "ObjectProperties";
        internal const string SaclChange = "SaclChange";
        internal const string SignificantChange = "SignificantChange";
        internal const string Who = "Who";
    }
}

namespace Ellavan.O365.MailboxAudit
{
    /// <summary>Keys of the object properties and details of a mailbox change.</summary>
    internal static class ChangeProperties
    {
        internal const string ClientInfo = "ClientInfo";
        internal const string ClientIpAddress = "ClientIpAddress";
        internal const string ObjectPath = "ObjectPath";
        internal const string SendAsUser = "SendAsUser";
        internal const string SendOnBehalfSmtpAddress = "SendOnBehalfSmtpAddress";
    }

    /// <summary>Trace texts of the mailbox audit data provider and its bookmark.</summary>
    internal static class NombAOnlineResources
    {
        internal const string NombAOnlineDisabled = "Mailbox audit collection is disabled.";
        internal const string GetMailboxAuditLogEvents = "Getting mailbox audit log events.";
        /// <summary>{0}: time written, {1}: event date, {2}: event identity.</summary>
        internal const string UpdateMailboxAuditCollectionSettings = "Mailbox audit collection settings updated: time written {0}, event date {1}, event identity {2}.";
        /// <summary>{0}: the bookmark date, {1}: the last mailbox event date.</summary>
        internal const string MailboxeventBookmarkDate = "Bookmark date {0}, last mailbox event date {1}.";
        /// <summary>{0}: the bookmark date, {1}: its identity.</summary>
        internal const string BookmarkProvideSummary = "Bookmark: date {0}, identity {1}.";
        /// <summary>{0}: the mailbox, {1}: the event date, {2}: the event identity.</summary>
        internal const string BookmarkProvideSummaryForMailbox = "Bookmark of mailbox {0}: date {1}, identity {2}.";
    }

    /// <summary>
    /// Trace texts of the certificate the Exchange Online session signs in with ({0}: its
    /// thumbprint), and the lock name 113's permission scan shares (StateInTimeWorkflowExecutor).
    /// </summary>
    public static class MailboxAuditResources
    {
        public const string ContainerWorkflowInstanceId = "MailboxAuditContainerWorkflow";

        internal const string CreateNewCertificateNotificationFormat = "Certificate {0} has been generated and added to the certificate storage.";
        internal const string ExistingCertificateNotificationFormat = "Certificate {0} has been found in the certificate storage.";
    }

    internal static class LogMessages
    {
        internal const string MailboxAuditDataProviderCreationLogMessage = "Creating the mailbox audit data provider.";
    }

    /// <summary>The certificate store name; its value is in no file, its name stands as text.</summary>
    internal static class AuditDiagnosticsConstants
    {
        internal const string EllavanAuditEncryptionStore = "EllavanAuditEncryptionStore";
    }

    /// <summary>The product account's relative DN; its values are in no file, their names stand as text.</summary>
    internal static class EllavanAccountUtils
    {
        internal const string EllavanAccountRelativeDN = "EllavanAccountRelativeDN";
        internal const string EllavanAccountRelativeDNPlusOneCharCN = "EllavanAccountRelativeDNPlusOneCharCN";
    }

    internal static class ExchangeOnlineCommands
    {
        /// <summary>
        /// The cmdlets that the permission settings retry by default (the hyphenated names of
        /// PermissionCollectionSettings.CommandsToRetry), imported so that they can be retried.
        /// </summary>
        internal static readonly IList<string> RetryCommands = new Ellavan.O365.ExchangeOnline.PermissionCollectionSettings()
            .CommandsToRetry.Split('|').Where(c => c.Contains("-")).ToList();
    }
}

namespace Ellavan.O365.MailboxAudit.AuditConfiguration
{
    /// <summary>Thrown when a mailbox's audit cannot be configured; the message is shown as it is.</summary>
    public class MailboxAuditConfigurationException : System.Exception
    {
        public MailboxAuditConfigurationException(string message) : base(message)
        {
        }
    }
}

namespace Ellavan.O365.MailboxAudit.SecurityDescriptor.Exceptions
{
    /// <summary>Thrown when a mailbox's security descriptor cannot be built.</summary>
    public class MailboxSecurityDescriptorCreationException : System.Exception
    {
        public MailboxSecurityDescriptorCreationException(string message) : base(message)
        {
        }
    }
}
