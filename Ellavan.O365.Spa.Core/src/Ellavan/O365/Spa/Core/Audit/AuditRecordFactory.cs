/*
 * Turns one JSON audit record into the matching AuditRecord subclass. Create first deserializes
 * only the Operation member through a private contract class and maps its name to the Operation
 * enum. The switch then picks SharePointAuditRecord, SharePointSharingAuditRecord or
 * SharePointFileOperationsAuditRecord. For operations that can come in more than one shape, it
 * also reads RecordType through a second private contract. Combinations with no class are logged
 * at debug level with the raw JSON and give null instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using Common.Logging;

using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Core.Audit
{
    /// <summary>
    /// Implements the creation policy by parsing the string context alone and keeps no instance
    /// state between calls.
    /// </summary>
    public class AuditRecordFactory : IContextCreationPolicy<AuditRecord, string>
    {
        #region Private Nested Types

        /// <summary>
        /// Deserializing a whole audit record into this contract picks out just RecordType; Create
        /// uses it only to choose between record classes.
        /// </summary>
        [DataContract]
        private sealed class AuditRecordType
        {
            #region Private Fields

            /// <summary>
            /// Keys are each member's integer value written as an invariant-culture decimal string,
            /// so RecordType is matched by its numeric text, not by member name.
            /// </summary>
            private static readonly IDictionary<string, AuditLogRecordType> _recordTypes = EnumExtensions.GetValues<AuditLogRecordType>()
                .ToDictionary(x => ((Int32)x).ToString(CultureInfo.InvariantCulture), x => x);
            private string mRecordType;

            #endregion Private Fields

            #region Public Properties

            /// <summary>
            /// IsRequired makes a data-contract deserializer reject JSON that has no RecordType
            /// member instead of leaving it null.
            /// </summary>
            [DataMember(IsRequired = true)]
            public String RecordType
            {
                get
                {
                    return mRecordType;
                }
                set
                {
                    mRecordType = value;
                }
            }

            #endregion Public Properties

            #region Public Methods

            /// <summary>
            /// A string with no matching key yields default(AuditLogRecordType), and Create then
            /// routes it exactly as it would route that value.
            /// </summary>
            public AuditLogRecordType ToAuditLogRecordType()
            {
                return _recordTypes.TryGetValue(RecordType, default(AuditLogRecordType));
            }

            #endregion Public Methods
        }

        /// <summary>
        /// Same single-member contract, for Operation; every Create call deserializes into this
        /// first.
        /// </summary>
        [DataContract]
        private sealed class OperationAuditRecord
        {
            #region Private Fields

            /// <summary>
            /// Keyed by member name through ToString, with the dictionary's default ordinal string
            /// comparer, so "FileAccessed" matches but "fileaccessed" does not.
            /// </summary>
            private static readonly IDictionary<string, Operation> _operations = EnumExtensions.GetValues<Operation>()
                .ToDictionary(x => x.ToString(), x => x);
            private String mOperation;

            #endregion Private Fields

            #region Public Properties

            [DataMember(IsRequired = true)]
            public String Operation
            {
                get
                {
                    return mOperation;
                }
                set
                {
                    mOperation = value;
                }
            }

            #endregion Public Properties

            #region Public Methods

            public Operation ToOperation()
            {
                // An unknown name becomes default(Operation), so it is handled by whichever case,
                // if any, lists that value.
                return _operations.TryGetValue(Operation, default(Operation));
            }

            #endregion Public Methods
        }

        #endregion Private Nested Types

        #region Private Static Fields

        /// <summary>
        /// Used only for the debug messages about records Create cannot map to a class.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetCurrentClassLogger();

        #endregion Private Static Fields

        #region Public Methods

        /// <summary>
        /// The JSON is parsed up to three times: once for Operation, once for RecordType in some
        /// cases, and once into the chosen class. A null context throws ArgumentNullException
        /// before any parsing.
        /// </summary>
        public AuditRecord Create(string context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // One encoding object is shared by every helper below, so all passes convert the text
            // the same way.
            var encoding = Encoding.UTF8;
            var operationAuditRecord = this.DeserializeFromJsonOperationRecord(context, encoding);

            // Most operations decide the class on their own; only FileSensitivityLabelApplied,
            // ApprovalSettingsUpdated and the four-operation group near the end also read
            // RecordType.
            switch (operationAuditRecord.ToOperation())
            {
                case Operation.FileAccessed:
                case Operation.FileDeleted:
                case Operation.FileDownloaded:
                case Operation.FileModified:
                case Operation.FileModifiedExtended:
                case Operation.FileRestored:
                case Operation.FileUploaded:
                case Operation.FileVersionsAllDeleted:
                case Operation.FolderCopied:
                case Operation.FolderCreated:
                case Operation.FolderDeleted:
                case Operation.FolderModified:
                case Operation.FolderMoved:
                case Operation.FolderRenamed:
                case Operation.FolderRestored:
                    {
                        return this.DeserializeFromJsonSharePointAuditRecord(context, encoding);
                    }

                case Operation.AddedToSecureLink:
                case Operation.AddedToSharingInvitation:
                case Operation.AnonymousLinkCreated:
                case Operation.AnonymousLinkUpdated:
                case Operation.AnonymousLinkRemoved:
                case Operation.AnonymousLinkUsed:
                case Operation.CompanyLinkCreated:
                case Operation.CompanyLinkUpdated:
                case Operation.CompanyLinkRemoved:
                case Operation.CompanyLinkUsed:
                case Operation.RemovedFromSecureLink:
                case Operation.RemovedFromSharingInvitation:
                case Operation.SecureLinkCreated:
                case Operation.SecureLinkUpdated:
                case Operation.ShareInvitationAccepted:
                case Operation.ShareInvitationCreated:
                case Operation.ShareInvitationRescinded:
                case Operation.ShareInvitationRevoked:
                case Operation.ShareInvitationValidated:
                case Operation.SharingInvitationCreated:
                case Operation.SharingInvitationUpdated:
                case Operation.InvitationAccepted:
                case Operation.InvitationValidated:
                case Operation.SecureLinkUsed:
                case Operation.AnonymousLinkRequestAccessApprovalRejected:
                case Operation.AnonymousLinkRequestAccessApprovalRequested:
                case Operation.AnonymousLinkRequestAccessApprovalApproved:
                case Operation.SharingSet:
                    {
                        return this.DeserializeFromJsonSharePointSharingAuditRecord(context, encoding);
                    }

                // Worked case: RecordType equal to SharePoint gives SharePointAuditRecord, while
                // any other record type, an unmatched one included, gives
                // SharePointFileOperationsAuditRecord, so this case never returns null.
                case Operation.FileSensitivityLabelApplied:
                    {
                        if (this.DeserializeFromJsonAuditRecordType(context, encoding).ToAuditLogRecordType() == AuditLogRecordType.SharePoint)
                        {
                            return this.DeserializeFromJsonSharePointAuditRecord(context, encoding);
                        }

                        return this.DeserializeFromJsonSharePointFileOperationsAuditRecord(context, encoding);
                    }

                case Operation.FileCheckedOut:
                case Operation.FileCheckedInExtended:
                case Operation.FileCheckedIn:
                case Operation.FileDeletedFirstStageRecycleBin:
                case Operation.FileMalwareDetected:
                case Operation.FileMoved:
                case Operation.FileRecycled:
                case Operation.FilePreviewed:
                case Operation.FolderDeletedFirstStageRecycleBin:
                case Operation.FolderMalwareDetected:
                case Operation.FolderModifiedForLargeAmountOfFiles:
                case Operation.FolderRecycled:
                case Operation.PageViewed:
                case Operation.FileAccessedExtended:
                case Operation.FileCopied:
                case Operation.FilePreviewedExtended:
                case Operation.FolderCheckedOut:
                case Operation.FolderPreviewed:
                case Operation.FolderViewed:
                case Operation.InformationProtectionPolicyRemoved:
                case Operation.CopilotInteraction:
                    {
                        return this.DeserializeFromJsonSharePointFileOperationsAuditRecord(context, encoding);
                    }

                // Here only SharePointFileOperation is accepted; every other record type is logged
                // with the operation and type and returns null.
                case Operation.ApprovalSettingsUpdated:
                    {
                        var recordType = this.DeserializeFromJsonAuditRecordType(context, encoding).ToAuditLogRecordType();
                        if (recordType == AuditLogRecordType.SharePointFileOperation)
                        {
                            return this.DeserializeFromJsonSharePointFileOperationsAuditRecord(context, encoding);
                        }

                        _logger.Debug(
                            String.Format(CultureInfo.InvariantCulture,
                                "Unknown operation {0} for AuditRecordType {1}. Json:{2}", operationAuditRecord.Operation,
                                recordType, context));

                        return null;
                    }

                // These four can arrive as either SharePoint or SharePointFileOperation, each with
                // its own class; any other record type is logged and returns null.
                case Operation.FileVersionsDeleted:
                case Operation.FolderModifiedExtended:
                case Operation.FileSensitivityLabelChanged:
                case Operation.FileSensitivityLabelRemoved:
                    {
                        var recordType = this.DeserializeFromJsonAuditRecordType(context, encoding);
                        switch (recordType.ToAuditLogRecordType())
                        {
                            case AuditLogRecordType.SharePoint:
                                {
                                    return this.DeserializeFromJsonSharePointAuditRecord(context, encoding);
                                }
                            case AuditLogRecordType.SharePointFileOperation:
                                {
                                    return this.DeserializeFromJsonSharePointFileOperationsAuditRecord(context, encoding);
                                }
                            default:
                                {
                                    _logger.Debug(
                                        String.Format(CultureInfo.InvariantCulture,
                                            "Unknown operation {0} for AuditRecordType {1}. Json:{2}", recordType.RecordType,
                                            operationAuditRecord.Operation, context));

                                    return null;
                                }
                        }
                    }
            }

            // Reached by every operation with no case above; an unknown name only lands here if
            // default(Operation) is itself not listed.
            _logger.Debug(
                String.Format(CultureInfo.InvariantCulture, "Unknown operation {0} for AuditRecordType: Json:{1}",
                    operationAuditRecord.Operation, context));
            return null;
        }

        #endregion Public Methods

        /// <summary>
        /// Each of these deserialize helpers builds a fresh DataContractHelper per call and reads
        /// the whole string into its own type; they differ only in that type.
        /// </summary>
        private OperationAuditRecord DeserializeFromJsonOperationRecord(string context, Encoding encoding)
        {
            var helper = new DataContractHelper<OperationAuditRecord>(encoding);

            return helper.DeserializeFromJson(context);
        }

        private AuditRecordType DeserializeFromJsonAuditRecordType(string context, Encoding encoding)
        {
            var helper = new DataContractHelper<AuditRecordType>(encoding);

            return helper.DeserializeFromJson(context);
        }

        /// <summary>
        /// Target for the plain file and folder group and for the mixed operations whose RecordType
        /// resolves to SharePoint.
        /// </summary>
        private SharePointAuditRecord DeserializeFromJsonSharePointAuditRecord(string context, Encoding encoding)
        {
            var helper = new DataContractHelper<SharePointAuditRecord>(encoding);

            return helper.DeserializeFromJson(context);
        }

        /// <summary>
        /// Reached only from the link and sharing-invitation group in Create.
        /// </summary>
        private SharePointSharingAuditRecord DeserializeFromJsonSharePointSharingAuditRecord(string context, Encoding encoding)
        {
            var helper = new DataContractHelper<SharePointSharingAuditRecord>(encoding);

            return helper.DeserializeFromJson(context);
        }

        /// <summary>
        /// Target for the file-operation group, for mixed operations resolving to
        /// SharePointFileOperation, and for the fallback branch of FileSensitivityLabelApplied.
        /// </summary>
        private SharePointFileOperationsAuditRecord DeserializeFromJsonSharePointFileOperationsAuditRecord(string context,
            Encoding encoding)
        {
            var helper = new DataContractHelper<SharePointFileOperationsAuditRecord>(encoding);

            return helper.DeserializeFromJson(context);
        }
    }
}
