/*
 * Defines the string names of the collector data, emails, summary, metadata, license and
 * send-result nodes and attributes, plus three result values. Because these are const fields, each
 * value is copied into every calling assembly at compile time, so changing one means rebuilding
 * those callers.
 */
namespace Ellavan.Interop.EmailNotificationClient
{
    public static class Constants
    {
        /// <summary>
        /// Collector data node name and the attribute names grouped with it: the object and
        /// collector GUIDs, the XSLT pack and the working directory.
        /// </summary>
        public const string CollectorDataNodeName = "CollectorData";
        public const string ManagedObjectGUIDAttributeName = "ManagedObjectGUID";
        public const string CollectorGUIDAttributeName = "CollectorGUID";
        public const string XsltPackAttributeName = "XSLTPack";
        public const string WorkingDirectoryAttributeName = "WorkingDirectory";
        /// <summary>
        /// Emails node with its Enabled and Value attribute names; both values are short generic
        /// words, so a text search for them also finds unrelated code.
        /// </summary>
        public const string EmailsNodeName = "Emails";
        public const string EmailEnabledAttributeName = "Enabled";
        public const string EmailValueName = "Value";
        /// <summary>
        /// Summary data and metadata names; the metadata group runs from EmailSubject through
        /// State.
        /// </summary>
        public const string SummaryDataNodeName = "SummaryData";
        public const string MetadataNodeName = "Metadata";
        public const string EmailSubjectAttributeName = "EmailSubject";
        public const string AttachmentFileNameAttributeName = "AttachmentFileName";
        public const string CollectorNameAttributeName = "CollectorName";
        public const string CollectorSiteCodeAttributeName = "CollectorSiteCode";
        public const string DisplayWorkstationAttributeName = "DisplayWorkstation";
        public const string ComputerAttributeName = "Computer";
        public const string ContainsChangesInAttachmentAttributeName = "ContainsChangesInAttachment";
        public const string CompressAttachmentAttributeName = "CompressAttachment";
        public const string IsFirstCollectionAttributeName = "IsFirstCollection";
        public const string StateAttributeName = "State";
        /// <summary>
        /// License node and its attribute names.
        /// </summary>
        public const string LicenseNodeName = "License";
        public const string LicenseTypeAttributeName = "LicenseType";
        public const string DaysLeftAttributeName = "DaysLeft";
        public const string ActiveDirectoryEnabledAccountsAttributeName = "ActiveDirectoryEnabledAccounts";
        public const string MaxActiveDirectoryEnabledAccountsAttributeName = "MaxActiveDirectoryEnabledAccounts";
        public const string IsOutOfComplianceAttributeName = "IsOutOfCompliance";
        public const string SummaryNodeName = "Summary";
        public const string SummaryItemsNodeName = "Items";
        public const string SummaryItemNodeType = "Item";
        public const string ChangeTypeAttributeName = "ChangeType";
        public const string CountAttributeName = "Count";
        public const string ChangesNodeName = "Changes";
        /// <summary>
        /// These three hold result values, not node or attribute names.
        /// </summary>
        public const string ResultAcceptedValue = "Accepted";
        public const string ResultBusyValue = "Busy";
        public const string ResultErrorValue = "Error";
        /// <summary>
        /// Attribute and node names for the send result, its error code and error text, and the
        /// per-address send details.
        /// </summary>
        public const string AttrSendEmailResult = "SendEmailResult";
        public const string AttrErrorCode = "ErrorCode";
        public const string AttrErrorString = "ErrorString";
        public const string NodeSendEmailDetails = "SendEmailDetails";
        public const string SendEmailSuccededForAddress = "Succeeded";
    }
}
