using Ellavan.Interop.EmailNotificationClient;

namespace Ellavan.Common.Reporting.MailNotification.Common
{
	/// <summary>
	/// Node and attribute names of the trees that ReportNodeBuilder builds for the e-mail client and
	/// reads back from its Send result. The client's own format stands in
	/// Ellavan.Interop.EmailNotificationClient.Constants (Ellavan.Interop.Interfaces); these names
	/// point at it, so both sides keep one spelling.
	/// </summary>
	public static class Const
	{
		// Recipients (IEmailNotificationClient.AddEmails): one entry per address, with the Enabled
		// flag and the address in Value.
		public const string RecordArchive = Constants.EmailsNodeName;
		public const string RecordArchiveIsFolder = Constants.EmailEnabledAttributeName;
		public const string RecordArchiveStepName = Constants.EmailValueName;

		// Collector data (the first node given to SetEmailSendingOptions).
		public const string TargetInfo = Constants.CollectorDataNodeName;
		public const string TargetReportId = Constants.CollectorGUIDAttributeName;
		public const string TargetTemplateId = Constants.ManagedObjectGUIDAttributeName;
		public const string TargetType = Constants.XsltPackAttributeName;
		public const string TargetAttachmentOriginalPath = Constants.WorkingDirectoryAttributeName;
		/// <summary>
		/// Name joined to the caller's working directory for the client's working path.
		/// </summary>
		public const string AttachmentFilename = "Attachment";

		// Summary data (the second node given to SetEmailSendingOptions).
		public const string ReportMetaInfo = Constants.SummaryDataNodeName;
		public const string ReportMetaInfoName = Constants.EmailSubjectAttributeName;
		public const string ReportMetaInfoAttachmentPath = Constants.AttachmentFileNameAttributeName;
		public const string ReportMetaInfoIsChanged = Constants.ContainsChangesInAttachmentAttributeName;
		public const string ReportMetaInfoIsCompress = Constants.CompressAttachmentAttributeName;
		public const string ReportMetaInfoIsRepeated = Constants.IsFirstCollectionAttributeName;
		public const string ReportMetaInfoState = Constants.StateAttributeName;
		public const string AgentInfo = Constants.MetadataNodeName;
		public const string AgentInfoProductName = Constants.CollectorNameAttributeName;
		public const string AgentInfoProductCode = Constants.CollectorSiteCodeAttributeName;
		public const string AgentInfoComputerName = Constants.DisplayWorkstationAttributeName;
		public const string AgentInfoComputerFullName = Constants.ComputerAttributeName;
		public const string LicenseInfo = Constants.LicenseNodeName;
		public const string AgentStorageInfoType = Constants.LicenseTypeAttributeName;
		public const string PeriodForStorage = Constants.DaysLeftAttributeName;
		public const string IsOutOfCompliance = Constants.IsOutOfComplianceAttributeName;

		// Change counts, added to the summary data before sending.
		public const string RecordChanges = Constants.SummaryNodeName;
		public const string RecordChangesContainer = Constants.SummaryItemsNodeName;
		public const string RecordChangesChangeNode = Constants.SummaryItemNodeType;
		public const string RecordChangesChangeNodeName = Constants.ChangeTypeAttributeName;
		public const string RecordChangesChangeNodeCount = Constants.CountAttributeName;

		/// <summary>
		/// Node that carries a chunk of changes (IEmailNotificationClient.AddChanges).
		/// </summary>
		public const string TableInfo = Constants.ChangesNodeName;

		// Send result.
		public const string ErrorType = Constants.AttrSendEmailResult;
		public const string ReplyCodeSuccess = Constants.ResultAcceptedValue;
		public const string ReplyCodeWarning = Constants.ResultBusyValue;
		public const string ReplyCodeError = Constants.ResultErrorValue;
		public const string RecordArchiveErrorReason = Constants.AttrErrorString;
		public const string WarningRetryInALittle = "The mail server is busy. Try again in a little while.";
	}
}
