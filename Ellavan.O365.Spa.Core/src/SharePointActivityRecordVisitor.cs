/*
 * Turns SharePoint audit records of three kinds (general, sharing and file operation) into
 * ActivityRecord entries for one monitor and managed object. Each Visit overload checks its
 * arguments and switches on the record's operation to a DoProcess handler. It adds the result to
 * the caller's collection unless the handler returned null because required event data or a real
 * change was missing. Every handler builds its record through CreateNewAuditRecord and wraps its
 * details with CreateDetails, which puts a user-agent source property first. Copy-start records
 * are buffered in sharedRecords across calls, so a later shared-file-copy record can borrow the
 * client IP of its matching start. In Teams mode, sharing records are filtered to a fixed set of
 * operations, and both sharing and file records are enriched with team information or dropped when
 * no team is found.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Ellavan.Common.AuditCore.AuditArchive.Models;
using Ellavan.O365.SharePoint.Interfaces.Audit;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.O365.Spa.Core;
using static Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.Spa.Core.Teams;
using Ellavan.O365.Spa.GroupMembers;
using Ellavan.Spa.Common.UserAgent.Interfaces;
using Account = Ellavan.Common.AuditCore.AuditArchive.Models.Account;
using ActivityRecord = Ellavan.Spa.Common.Core.AuditArchive.Models.ActivityRecord;
using AuditChangeType = Ellavan.Spa.Common.Data.Audit.AuditChangeType;
using IManagedObject = Ellavan.Spa.Common.Core.IManagedObject;
using NetworkInfo = Ellavan.Common.AuditCore.AuditArchive.Models.NetworkInfo;
using RecordDetails = Ellavan.Common.AuditCore.AuditArchive.Models.RecordDetails;
using SensitiveActivityRecord = Ellavan.O365.Spa.Core.DataClassification.SensitiveActivityRecord;

#endregion

/// <summary>
/// Every ActivityRecord this visitor creates is stamped with the same monitorId, managedObject and
/// userAgentUrl held here. Instances also keep mutable state in sharedRecords between calls. So the
/// same instance must see a copy-start record before its copied record for the two to be linked,
/// and records split across instances are never linked.
/// </summary>
internal sealed class SharePointActivityRecordVisitor : IContextAuditRecordVisitor<ICollection<ActivityRecord>>
{
    private readonly IManagedObject managedObject;
    private readonly Guid monitorId;
    private readonly string userAgent;
    /// <summary>
    /// Written into AuditItemValue of every record this instance produces.
    /// </summary>
    private readonly string userAgentUrl;

    /// <summary>
    /// Buffered copy-start records older than this are dropped. The age comparison is in fractional
    /// days and strict, so a record exactly three days old stays and one three days and one second
    /// old goes.
    /// </summary>
    private readonly TimeSpan sharedRecordsRemovingPeriod = TimeSpan.FromDays(3);
    /// <summary>
    /// Copy-start records waiting for their copied counterpart. An entry leaves when
    /// FindConnectedSaveItem matches it, or when RemoveExpiredSharedRecords finds it too old. The
    /// expiry pass runs only when a new start record is added, so the list is not pruned while no
    /// starts arrive.
    /// </summary>
    private readonly List<SharePointAuditRecord> sharedRecords;
    private readonly IUserAgentProcessor<string> userAgentProcessor;
    private readonly SharePointServiceProvider sharePointServiceProvider;

    /// <summary>
    /// Read once at construction from ProductInfo, so a change of product mode later has no effect
    /// on an existing instance.
    /// </summary>
    private readonly bool isTeams;

    /// <summary>
    /// Stores the dependencies as given. userAgentProcessor and sharePointServiceProvider may be
    /// null, because ProcessUserAgentString and AddGroupInfo reach them only through
    /// null-conditional calls.
    /// </summary>
    public SharePointActivityRecordVisitor(
        Guid monitorId,
        IManagedObject managedObject,
        string userAgent,
        string userAgentUrl,
        IUserAgentProcessor<string> userAgentProcessor,
        SharePointServiceProvider sharePointServiceProvider)
    {
        this.managedObject = managedObject;
        this.monitorId = monitorId;
        this.userAgent = userAgent;
        this.userAgentUrl = userAgentUrl;
        sharedRecords = new List<SharePointAuditRecord>();
        this.userAgentProcessor = userAgentProcessor;
        this.sharePointServiceProvider = sharePointServiceProvider;
        isTeams = ProductInfo.Get().IsTeams;
    }

    #region Implementation of IContextAuditRecordVisitor<out ICollection<ActivityRecord>>

    /// <summary>
    /// Plain audit records are only validated; nothing is added for them.
    /// </summary>
    public void Visit(ICollection<ActivityRecord> records, AuditRecord record)
    {
        if (records == null)
        {
            throw new ArgumentNullException(nameof(records));
        }

        if (record == null)
        {
            throw new ArgumentNullException(nameof(record));
        }
    }

    /// <summary>
    /// Records seen through the base SharePoint type are only validated and add nothing to the
    /// collection.
    /// </summary>
    public void Visit(ICollection<ActivityRecord> records, SharePointBaseAuditRecord record)
    {
        if (records == null)
        {
            throw new ArgumentNullException(nameof(records));
        }

        if (record == null)
        {
            throw new ArgumentNullException(nameof(record));
        }
    }

    /// <summary>
    /// Dispatches general SharePoint records by operation. Only the listed operations are handled;
    /// any other throws InvalidOperationException with a message formatted from a resource string
    /// and the raw Operation value. A new operation must therefore get a case here before records
    /// carrying it reach this visitor.
    /// </summary>
    public void Visit(ICollection<ActivityRecord> records, SharePointAuditRecord record)
    {
        if (records == null)
        {
            throw new ArgumentNullException(nameof(records));
        }

        if (record == null)
        {
            throw new ArgumentNullException(nameof(record));
        }

        // Stays null for the copy-start case and whenever a handler rejects the record, so nothing
        // is added below.
        ActivityRecord activityRecord = null;

        switch (record.GetOperation())
        {
            case Operation.SiteCollectionAdminAdded:
                activityRecord = DoProcessSiteCollectionAdminAdded(record);
                break;
            case Operation.SiteCollectionAdminRemoved:
                activityRecord = DoProcessSiteCollectionAdminRemoved(record);
                break;
            case Operation.GroupRemoved:
                activityRecord = DoProcessGroupRemoved(record);
                break;
            case Operation.ListUpdated:
                activityRecord = DoProcessListUpdated(record);
                break;
            // Moves and renames arriving as general records read old and new names and paths from
            // EventData. The file-operations overload instead reads the destination fields of its
            // record type.
            case Operation.FileMoved:
                activityRecord = DoProcessMovedByEventData(record);
                break;
            case Operation.FileRenamed:
                activityRecord = DoProcessRenamedByEventData(record);
                break;
            // Here a recycle reports the host of ObjectId as Where, while the file-operations
            // overload reports the site URL for the same operation.
            case Operation.FileRecycled:
                activityRecord = DoProcessRecycled(record);
                break;
            case Operation.SiteCollectionCreated:
                activityRecord = DoProcessSiteCollectionCreated(record);
                break;
            case Operation.GroupAdded:
                activityRecord = DoProcessGroupAdded(record);
                break;
            case Operation.GroupUpdated:
                activityRecord = DoProcessGroupUpdated(record);
                break;
            case Operation.SharingPolicyChanged:
                activityRecord = DoProcessSharingPolicyChanged(record);
                break;
            case Operation.SharingSettingChanged:
                activityRecord = DoProcessSharingSettingChanged(record);
                break;
            case Operation.PermissionLevelAdded:
                activityRecord = DoProcessPermissionLevelAdded(record);
                break;
            case Operation.PermissionLevelModified:
                activityRecord = DoProcessPermissionLevelModified(record);
                break;
            case Operation.PermissionLevelRemoved:
                activityRecord = DoProcessPermissionLevelRemoved(record);
                break;
            case Operation.SiteDeleted:
                activityRecord = DoProcessSiteDeleted(record);
                break;
            case Operation.SharedFileCopied:
                activityRecord = DoProcessSharedFileCopied(record);
                break;
            // Buffers the start record and leaves activityRecord null, so nothing is added now. A
            // later SharedFileCopied record visited by this same instance may consume the buffered
            // entry and take its client IP.
            case Operation.SharedFileCopyStarted:
                AddSharedRecord(record);
                break;
            case Operation.FolderRenamed:
                activityRecord = DoProcessRenamedByEventData(record);
                break;
            case Operation.FolderMoved:
                activityRecord = DoProcessMovedByEventData(record);
                break;
            // Unhandled operations are an error rather than a silent skip, so the caller sees the
            // exception and the collection is left untouched for this record.
            default:
                {
                    throw new InvalidOperationException(
                        string.Format(
                            CultureInfo.InvariantCulture, ResourceStrings.GetString(977381056), record.Operation));
                }
        }

        // Null means the handler found required data missing or no watched property changed; such
        // records are skipped without error.
        if (activityRecord != null)
        {
            records.Add(activityRecord);
        }
    }

    /// <summary>
    /// Dispatches sharing records. In Teams mode, operations outside IsTeamsOperation return before
    /// the switch, so they neither throw nor add anything. Outside Teams mode every operation in
    /// the switch is handled and any other throws.
    /// </summary>
    public void Visit(ICollection<ActivityRecord> records, SharePointSharingAuditRecord record)
    {
        if (records == null)
        {
            throw new ArgumentNullException(nameof(records));
        }

        if (record == null)
        {
            throw new ArgumentNullException(nameof(record));
        }

        var operation = record.GetOperation();
        // For example, SharingInvitationAccepted and AccessRequestCreated return here in Teams
        // mode without a record, even though the switch below has handlers for them.
        if (isTeams && !IsTeamsOperation(record))
        {
            return;
        }

        ActivityRecord activityRecord = null;
        switch (operation)
        {
            case Operation.SharingSet:
                activityRecord = DoProcessSharingSet(record);
                break;
            case Operation.SharingRevoked:
                activityRecord = DoProcessSharingRevoked(record);
                break;
            case Operation.SharingInvitationAccepted:
                activityRecord = DoProcessSharingInvitationAccepted(record);
                break;
            case Operation.SharingInvitationCreated:
                activityRecord = DoProcessSharingInvitationCreated(record);
                break;
            case Operation.AddedToGroup:
                activityRecord = DoProcessAddedToGroup(record);
                break;
            case Operation.RemovedFromGroup:
                activityRecord = DoProcessRemovedFromGroup(record);
                break;
            case Operation.AnonymousLinkCreated:
                activityRecord = DoProcessAnonymousLinkCreated(record);
                break;
            case Operation.AnonymousLinkUsed:
                activityRecord = DoProcessAnonymousLinkUsed(record);
                break;
            case Operation.AnonymousLinkRemoved:
                activityRecord = DoProcessAnonymousLinkRemoved(record);
                break;
            case Operation.CompanyLinkCreated:
                activityRecord = DoProcessCompanyLinkCreated(record);
                break;
            case Operation.CompanyLinkUpdated:
                activityRecord = DoProcessCompanyLinkUpdated(record);
                break;
            case Operation.CompanyLinkRemoved:
                activityRecord = DoProcessCompanyLinkRemoved(record);
                break;
            case Operation.CompanyLinkUsed:
                activityRecord = DoProcessCompanyLinkUsed(record);
                break;
            case Operation.AccessInvitationCreated:
                activityRecord = DoProcessAccessInvitationCreated(record);
                break;
            case Operation.AccessInvitationRevoked:
                activityRecord = DoProcessAccessInvitationRevoked(record);
                break;
            case Operation.AccessRequestCreated:
                activityRecord = DoProcessAccessRequestCreated(record);
                break;
            case Operation.AccessRequestRejected:
                activityRecord = DoProcessAccessRequestRejected(record);
                break;
            case Operation.SecureLinkCreated:
                activityRecord = DoProcessSecureLinkCreated(record);
                break;
            case Operation.SecureLinkDeleted:
                activityRecord = DoProcessSecureLinkDeleted(record);
                break;
            case Operation.SecureLinkUsed:
                activityRecord = DoProcessSecureLinkUsed(record);
                break;
            case Operation.SecureLinkUpdated:
                activityRecord = DoProcessSecureLinkUpdated(record);
                break;
            case Operation.AddedToSecureLink:
                activityRecord = DoProcessAddedToSecureLink(record);
                break;
            case Operation.RemovedFromSecureLink:
                activityRecord = DoProcessRemovedFromSecureLink(record);
                break;
            case Operation.SharingInheritanceBroken:
                activityRecord = DoProcessSharingInheritanceBroken(record);
                break;
            case Operation.SharingInheritanceReset:
                activityRecord = DoProcessSharingInheritanceReset(record);
                break;
            case Operation.AccessRequestUpdated:
                activityRecord = DoProcessAccessRequestUpdated(record);
                break;
            case Operation.AccessInvitationUpdated:
                activityRecord = DoProcessAccessInvitationUpdated(record);
                break;
            case Operation.AccessInvitationExpired:
                activityRecord = DoProcessAccessInvitationExpired(record);
                break;
            // Reached only for operations outside the switch; in Teams mode only operations that
            // passed the filter get this far.
            default:
                {
                    throw new InvalidOperationException(
                        string.Format(
                            CultureInfo.InvariantCulture, ResourceStrings.GetString(977381056), record.Operation));
                }
        }

        // AddGroupInfo returns null when the handler result is null or no team is found for its
        // Where and Time. So in Teams mode a sharing record with no matching team is not added.
        if (isTeams)
        {
            activityRecord = AddGroupInfo(activityRecord);
        }

        if (activityRecord != null)
        {
            records.Add(activityRecord);
        }
    }

    /// <summary>
    /// Dispatches file and folder operation records. Most operations map directly to a change type
    /// through Create, which uses SiteUrl as Where. Moves, renames, copies, restores and label
    /// changes add details through their own handlers, and unknown operations throw.
    /// </summary>
    public void Visit(ICollection<ActivityRecord> records, SharePointFileOperationsAuditRecord record)
    {
        if (records == null)
        {
            throw new ArgumentNullException(nameof(records));
        }

        if (record == null)
        {
            throw new ArgumentNullException(nameof(record));
        }

        ActivityRecord activityRecord = null;

        switch (record.GetOperation())
        {
            case Operation.FileUploaded:
                activityRecord = Create(record, AuditChangeType.Added);
                break;
            case Operation.FileDownloaded:
                activityRecord = Create(record, AuditChangeType.Downloaded);
                break;
            case Operation.FileCheckedOut:
                activityRecord = Create(record, AuditChangeType.CheckedOut);
                break;
            case Operation.FileMoved:
                activityRecord = DoProcessFileMoved(record);
                break;
            case Operation.FileAccessed:
                activityRecord = Create(record, AuditChangeType.Read);
                break;
            // Deleted and recycled both report Removed, so this path does not tell them apart in
            // the change type.
            case Operation.FileDeleted:
            case Operation.FileRecycled:
                activityRecord = Create(record, AuditChangeType.Removed);
                break;
            case Operation.FileModified:
                activityRecord = Create(record, AuditChangeType.Modified);
                break;
            case Operation.FileRestored:
                activityRecord = DoProcessRestored(record);
                break;
            case Operation.FileRenamed:
                activityRecord = DoProcessFileRenamed(record);
                break;
            // Sync uploads count as Added and sync downloads as Read, the same change types as
            // ordinary uploads and accesses.
            case Operation.FileSyncUploadedFull:
                activityRecord = Create(record, AuditChangeType.Added);
                break;
            case Operation.FileSyncDownloadedFull:
                activityRecord = Create(record, AuditChangeType.Read);
                break;
            case Operation.FileCopied:
                activityRecord = DoProcessCopied(record);
                break;
            case Operation.FilePreviewed:
                activityRecord = Create(record, AuditChangeType.Read);
                break;
            case Operation.FileAccessedExtended:
                activityRecord = Create(record, AuditChangeType.Read);
                break;
            case Operation.FileCheckedIn:
                activityRecord = Create(record, AuditChangeType.CheckedIn);
                break;
            case Operation.FolderRenamed:
                activityRecord = DoProcessFileRenamed(record);
                break;
            case Operation.FolderCreated:
                activityRecord = Create(record, AuditChangeType.Added);
                break;
            case Operation.FolderCopied:
                activityRecord = DoProcessCopied(record);
                break;
            case Operation.FolderDeleted:
            case Operation.FolderRecycled:
                activityRecord = Create(record, AuditChangeType.Removed);
                break;
            case Operation.FolderModified:
                activityRecord = Create(record, AuditChangeType.Modified);
                break;
            case Operation.FolderRestored:
                activityRecord = DoProcessRestored(record);
                break;
            case Operation.FolderMoved:
                activityRecord = DoProcessFileMoved(record);
                break;
            case Operation.FileSensitivityLabelApplied:
                activityRecord = DoProcessSensitivityLabelApplied(record);
                break;
            case Operation.FileSensitivityLabelRemoved:
                activityRecord = DoProcessSensitivityLabelRemoved(record);
                break;
            case Operation.FileSensitivityLabelChanged:
                activityRecord = DoProcessSensitivityLabelChanged(record);
                break;
            default:
                {
                    throw new InvalidOperationException(
                        string.Format(
                            CultureInfo.InvariantCulture, ResourceStrings.GetString(977381056), record.Operation));
                }
        }

        // Same Teams enrichment as for sharing records but without an operation filter. Every file
        // operation in Teams mode therefore needs a matching team to be recorded.
        if (isTeams)
        {
            activityRecord = AddGroupInfo(activityRecord);
        }

        if (activityRecord != null)
        {
            records.Add(activityRecord);
        }
    }

    #endregion

    /// <summary>
    /// Records a change of site collection administrators with one multiple-change entry per
    /// modified property. Each entry carries that property's NewValue as added values under the
    /// same fixed name. The Select is deferred, so ModifiedProperties is enumerated when the
    /// details are read, not here, and an empty list yields no entries.
    /// </summary>
    private ActivityRecord DoProcessSiteCollectionAdminAdded(SharePointAuditRecord record)
    {
        RecordDetails details;

        // Positional arguments: fixed object type TextResource50, so addItemNameToObjectType has
        // no effect. No path or Where override, so both come from ObjectId. No host reduction and
        // no account, workstation or URL override. setUrl is true, so Url is ObjectId without its
        // query string.
        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, Resources2.TextResource50(), true, null, null, false, null, null, null,
            true);

        var props = new RecordDetails
        {
            MultipleChanges =
                record.ModifiedProperties.Select(
                    m =>
                        new PropertyMultipleChange
                        {
                            Name = Resources2.TextResource51(),
                            InternalName = Resources2.TextResource51(),
                            AddedValues = m.NewValue
                        })
        };

        details = props;
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Mirror of the added case: each modified property's OldValue becomes the removed values under
    /// the same fixed name.
    /// </summary>
    private ActivityRecord DoProcessSiteCollectionAdminRemoved(SharePointAuditRecord record)
    {
        RecordDetails details;

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, Resources2.TextResource50(), true, null, null, false, null, null, null,
            true);

        var props = new RecordDetails
        {
            MultipleChanges = record.ModifiedProperties.Select(
                m =>
                    new PropertyMultipleChange
                    {
                        Name = Resources2.TextResource51(),
                        InternalName = Resources2.TextResource51(),
                        RemovedValues = m.OldValue
                    })
        };

        details = props;
        result.Details = CreateDetails(record.UserAgent, details);
        return result;
    }

    /// <summary>
    /// Needs a principal from EventData under one of two keys, tried in order; without either, no
    /// record is produced. The added value reads as target then principal in parentheses; for
    /// example, target "X" and principal "Y" give "X (Y)".
    /// </summary>
    private ActivityRecord DoProcessSharingSet(SharePointSharingAuditRecord record)
    {
        var principalName = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText22()) ??
                            GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText23());

        if (principalName == null)
        {
            return null;
        }

        // Where comes from GetTargetUrl: the trimmed SiteUrl, or the scheme and host of ObjectId
        // when SiteUrl is empty. Url is ObjectId without its query.
        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        RecordDetails details = CreateDetailsMultipleChange(
            Resources2.TextResource35(), CreateUserFriendlyName(record.TargetUserOrGroupName, principalName), null);

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Revocation needs no event data: the target name goes straight into removed values.
    /// </summary>
    private ActivityRecord DoProcessSharingRevoked(SharePointSharingAuditRecord record)
    {
        RecordDetails details;

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        details = CreateDetailsMultipleChange(Resources2.TextResource35(), null, record.TargetUserOrGroupName);
        result.Details = CreateDetails(record.UserAgent, details);
        return result;
    }

    /// <summary>
    /// Both an account name and a principal must be found in EventData, or no record is produced.
    /// The principal is looked up under one key first, then under the two SharingSet keys. The
    /// account name found here replaces UserId as the record's account, while the added value pairs
    /// UserId with the principal.
    /// </summary>
    private ActivityRecord DoProcessSharingInvitationAccepted(SharePointSharingAuditRecord record)
    {
        var accountName = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText31());
        if (accountName == null)
        {
            return null;
        }

        var principalName = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText01());
        if (principalName == null)
        {
            principalName = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText22()) ??
                            GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText23());
            if (principalName == null)
            {
                return null;
            }
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, null, true, null, GetTargetUrl(record), false, accountName, null, null,
            true);

        RecordDetails accessGrantedDetails = CreateDetailsMultipleChange(
            Resources2.TextResource35(), CreateUserFriendlyName(record.UserId, principalName), null);
        result.Details = CreateDetails(record.UserAgent, accessGrantedDetails);

        return result;
    }

    private ActivityRecord DoProcessSharingInvitationCreated(SharePointSharingAuditRecord record)
    {
        RecordDetails details;

        // Invitations on items of this ItemType produce no record. The same ItemType value is
        // mapped to another type name by GetChangeActionTypeStringByObjType for the records that
        // are kept.
        if (record.ItemType.Equals(LocalizedStrings.ResourceText13()))
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        details = CreateDetailsMultipleChange(Resources2.TextResource35(), record.TargetUserOrGroupName, null);
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// The group name from EventData becomes ObjectPath and the object type is fixed. setUrl is
    /// false, so Url is left unset, and Where falls back to ObjectId. Without the group name there
    /// is no record.
    /// </summary>
    private ActivityRecord DoProcessAddedToGroup(SharePointSharingAuditRecord record)
    {
        var groupName = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText14());
        if (groupName == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, Resources2.TextResource20(), true, groupName, null, false, null, null,
            null, false);

        RecordDetails details =
            CreateDetailsMultipleChange(Resources2.TextResource22(), record.TargetUserOrGroupName, null);
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Same shape as AddedToGroup, with the target name in removed values instead of added values.
    /// </summary>
    private ActivityRecord DoProcessRemovedFromGroup(SharePointSharingAuditRecord record)
    {
        var groupName = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText14());
        if (groupName == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, Resources2.TextResource20(), true, groupName, null, false, null, null,
            null, false);

        RecordDetails details =
            CreateDetailsMultipleChange(Resources2.TextResource22(), null, record.TargetUserOrGroupName);
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Uses the first modified property whose NewValue is not null as the removed group's path; if
    /// none has one, no record. Details carry only the user-agent source property.
    /// </summary>
    private ActivityRecord DoProcessGroupRemoved(SharePointAuditRecord record)
    {
        var modifiedProperty = record.ModifiedProperties.FirstOrDefault(m => m.NewValue != null);
        if (modifiedProperty == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Removed, Resources2.TextResource20(), true, modifiedProperty.NewValue, null,
            false, null, null, null, false);

        result.Details = CreateDetails(record.UserAgent, null);

        return result;
    }

    /// <summary>
    /// A link id in EventData is required. The added value is TextResource11 followed by the id in
    /// parentheses.
    /// </summary>
    private ActivityRecord DoProcessAnonymousLinkCreated(SharePointSharingAuditRecord record)
    {
        var linkId = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText42());
        if (linkId == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        RecordDetails details = CreateDetailsMultipleChange(
            Resources2.TextResource35(), CreateUserFriendlyName(Resources2.TextResource11(), linkId), null);
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Link use is recorded as Read, with a name-value naming the link kind. No link id is looked
    /// up, so a record is always produced.
    /// </summary>
    private ActivityRecord DoProcessAnonymousLinkUsed(SharePointSharingAuditRecord record)
    {
        RecordDetails details;

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Read, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        details = CreateDetailsNameValue(Resources2.TextResource02(), Resources2.TextResource11());
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    private ActivityRecord DoProcessAnonymousLinkRemoved(SharePointSharingAuditRecord record)
    {
        var linkId = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText42());
        if (linkId == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        RecordDetails details = CreateDetailsMultipleChange(
            Resources2.TextResource35(), null, CreateUserFriendlyName(Resources2.TextResource11(), linkId));
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Same pattern as the anonymous-link handlers, labelled with TextResource07 instead.
    /// </summary>
    private ActivityRecord DoProcessCompanyLinkCreated(SharePointSharingAuditRecord record)
    {
        var linkId = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText42());
        if (linkId == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        RecordDetails details = CreateDetailsMultipleChange(
            Resources2.TextResource35(), CreateUserFriendlyName(Resources2.TextResource07(), linkId), null);
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Needs both a link id and a second EventData value. The added value has three parts, label,
    /// id and value, in the form "A (B) (C)".
    /// </summary>
    private ActivityRecord DoProcessCompanyLinkUpdated(SharePointSharingAuditRecord record)
    {
        var linkId = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText42());
        if (linkId == null)
        {
            return null;
        }

        var linkValue = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText11());
        if (linkValue == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        RecordDetails details = CreateDetailsMultipleChange(
            Resources2.TextResource35(), CreateUserFriendlyName(Resources2.TextResource07(), linkId, linkValue),
            null);
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    private ActivityRecord DoProcessCompanyLinkRemoved(SharePointSharingAuditRecord record)
    {
        var linkId = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText42());
        if (linkId == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        RecordDetails details = CreateDetailsMultipleChange(
            Resources2.TextResource35(), null, CreateUserFriendlyName(Resources2.TextResource07(), linkId));
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    private ActivityRecord DoProcessCompanyLinkUsed(SharePointSharingAuditRecord record)
    {
        RecordDetails details;

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Read, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        details = CreateDetailsNameValue(Resources2.TextResource02(), Resources2.TextResource07());
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Secure-link handlers follow the same pattern with TextResource42 as the label. Created and
    /// updated build identical details, so in the record they differ only by the source record, not
    /// by their content.
    /// </summary>
    private ActivityRecord DoProcessSecureLinkCreated(SharePointSharingAuditRecord record)
    {
        var linkId = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText42());
        if (linkId == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        RecordDetails details = CreateDetailsMultipleChange(
            Resources2.TextResource35(), CreateUserFriendlyName(Resources2.TextResource42(), linkId), null);
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    private ActivityRecord DoProcessSecureLinkDeleted(SharePointSharingAuditRecord record)
    {
        var linkId = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText42());
        if (linkId == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        RecordDetails details = CreateDetailsMultipleChange(
            Resources2.TextResource35(), null, CreateUserFriendlyName(Resources2.TextResource42(), linkId));
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    private ActivityRecord DoProcessSecureLinkUsed(SharePointSharingAuditRecord record)
    {
        RecordDetails details;

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Read, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        details = CreateDetailsNameValue(Resources2.TextResource02(), Resources2.TextResource42());
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    private ActivityRecord DoProcessSecureLinkUpdated(SharePointSharingAuditRecord record)
    {
        var linkId = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText42());
        if (linkId == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        RecordDetails details = CreateDetailsMultipleChange(
            Resources2.TextResource35(), CreateUserFriendlyName(Resources2.TextResource42(), linkId), null);
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Combines two detail kinds: a name-value holding the target's type, and a multiple change
    /// whose added value is the target name with the link id in parentheses. Only the collection
    /// properties of the two helper results are copied into the new RecordDetails.
    /// </summary>
    private ActivityRecord DoProcessAddedToSecureLink(SharePointSharingAuditRecord record)
    {
        var linkId = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText42());
        if (linkId == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        var details = new RecordDetails
        {
            NameValueProperties = CreateDetailsNameValue(Resources2.TextResource20(), record.TargetUserOrGroupType)
                .NameValueProperties,
            MultipleChanges = CreateDetailsMultipleChange(
                    Resources2.TextResource35(), CreateUserFriendlyName(record.TargetUserOrGroupName, linkId), null)
                .MultipleChanges
        };

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Same as AddedToSecureLink, with the combined target and link id moved to removed values.
    /// </summary>
    private ActivityRecord DoProcessRemovedFromSecureLink(SharePointSharingAuditRecord record)
    {
        var linkId = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText42());
        if (linkId == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        var details = new RecordDetails
        {
            NameValueProperties = CreateDetailsNameValue(Resources2.TextResource20(), record.TargetUserOrGroupType)
                .NameValueProperties,
            MultipleChanges = CreateDetailsMultipleChange(
                    Resources2.TextResource35(), null, CreateUserFriendlyName(record.TargetUserOrGroupName, linkId))
                .MultipleChanges
        };

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Resetting records a property change from ResourceText16 to ResourceText43. The broken case
    /// below records the reverse, so a break followed by a reset ends on the starting value.
    /// </summary>
    private ActivityRecord DoProcessSharingInheritanceReset(SharePointSharingAuditRecord record)
    {
        RecordDetails details;

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        details = CreateDetailsPropertyChange(
            Resources2.TextResource33(), LocalizedStrings.ResourceText43(), LocalizedStrings.ResourceText16());

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    private ActivityRecord DoProcessSharingInheritanceBroken(SharePointSharingAuditRecord record)
    {
        RecordDetails details;

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        details = CreateDetailsPropertyChange(
            Resources2.TextResource33(), LocalizedStrings.ResourceText16(), LocalizedStrings.ResourceText43());

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Only two ItemType values are audited, each with its own set of watched modified properties
    /// mapped to display names. Any other ItemType, or no watched property whose value actually
    /// changed, gives null. For example, if only the first watched property changed from "a" to
    /// "b", the details hold one change named TextResource49.
    /// </summary>
    private ActivityRecord DoProcessListUpdated(SharePointAuditRecord record)
    {
        RecordDetails details;
        ActivityRecord result = null;

        if (record.ItemType.Equals(LocalizedStrings.ResourceText36()))
        {
            var properties = new Dictionary<string, string>
            {
                { LocalizedStrings.ResourceText33(), Resources2.TextResource49() },
                { LocalizedStrings.ResourceText32(), Resources2.TextResource48() }
            };

            // details is set only when this returns true, so it is never null inside the branch.
            if (IsChangeContainsProperties(record.ModifiedProperties, properties, out details))
            {
                result = CreateNewAuditRecord(
                    record, AuditChangeType.Modified, Resources2.TextResource52(), true, null, null, false, null, null,
                    null, true);
                result.Details = CreateDetails(record.UserAgent, details);
            }
        }
        else if (record.ItemType.Equals(LocalizedStrings.ResourceText41()))
        {
            // The second ItemType watches the same two properties as the first plus five more.
            var properties = new Dictionary<string, string>
            {
                { LocalizedStrings.ResourceText33(), Resources2.TextResource49() },
                { LocalizedStrings.ResourceText32(), Resources2.TextResource48() },
                { LocalizedStrings.ResourceText28(), Resources2.TextResource18() },
                { LocalizedStrings.ResourceText34(), Resources2.TextResource44() },
                { LocalizedStrings.ResourceText02(), Resources2.TextResource05() },
                { LocalizedStrings.ResourceText04(), Resources2.TextResource12() },
                { LocalizedStrings.ResourceText29(), Resources2.TextResource37() }
            };

            if (IsChangeContainsProperties(record.ModifiedProperties, properties, out details))
            {
                result = CreateNewAuditRecord(
                    record, AuditChangeType.Modified, Resources2.TextResource47(), true, userAgent, userAgent, false,
                    null, null, null, false);
                result.Details = CreateDetails(record.UserAgent, details);
            }
        }

        return result;
    }

    /// <summary>
    /// Adds the destination path as a name-value. When DestinationRelativeUrl or
    /// DestinationFileName is null the value is null, but the record is still produced.
    /// </summary>
    private ActivityRecord DoProcessFileMoved(SharePointFileOperationsAuditRecord record)
    {
        RecordDetails details;

        var result = Create(record, AuditChangeType.Moved);

        details = CreateDetailsNameValue(Resources2.TextResource13(), GetDestinationPath(record));

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// useHostAsWhere is true, so Where is only the scheme and host of ObjectId, or ObjectId itself
    /// when it cannot be parsed as a URI.
    /// </summary>
    private ActivityRecord DoProcessRecycled(SharePointAuditRecord record)
    {
        var result = CreateNewAuditRecord(
            record, AuditChangeType.Removed, null, true, null, null, true, null, null, null, true);

        result.Details = CreateDetails(record.UserAgent, null);

        return result;
    }

    private ActivityRecord DoProcessMovedByEventData(SharePointAuditRecord record)
    {
        return CreateFromEventDataNameAndPathChange(record, AuditChangeType.Moved);
    }

    private ActivityRecord DoProcessRenamedByEventData(SharePointAuditRecord record)
    {
        return CreateFromEventDataNameAndPathChange(record, AuditChangeType.Renamed);
    }

    /// <summary>
    /// Shared by move and rename. A new name and a new path from EventData are required; old values
    /// may be missing and are stored as null. Details hold two property changes, name first and
    /// path second, and Where is the host of ObjectId.
    /// </summary>
    private ActivityRecord CreateFromEventDataNameAndPathChange(
        SharePointAuditRecord record, AuditChangeType auditChangeType)
    {
        var result = CreateNewAuditRecord(
            record, auditChangeType, null, true, null, null, true, null, null, null, true);

        var oldName = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText38());
        var newName = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText40());
        if (newName == null)
        {
            return null;
        }

        var oldPath = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText37());
        var newPath = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText39());
        if (newPath == null)
        {
            return null;
        }

        var details = new RecordDetails
        {
            Changes = new List<PropertyChange>
            {
                new PropertyChange
                {
                    Name = Resources2.TextResource54(),
                    InternalName = Resources2.TextResource54(),
                    NewValue = newName,
                    OldValue = oldName
                },
                new PropertyChange
                {
                    Name = Resources2.TextResource19(),
                    InternalName = Resources2.TextResource19(),
                    NewValue = newPath,
                    OldValue = oldPath
                }
            }
        };

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// A restore is reported as Added, with a fixed name-value marking it as a restore.
    /// </summary>
    private ActivityRecord DoProcessRestored(SharePointFileOperationsAuditRecord record)
    {
        RecordDetails details;

        var result = Create(record, AuditChangeType.Added);

        details = CreateDetailsNameValue(Resources2.TextResource31(), Resources2.TextResource38());

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Only the new destination path is recorded as the new value; the old value is left null.
    /// </summary>
    private ActivityRecord DoProcessFileRenamed(SharePointFileOperationsAuditRecord record)
    {
        RecordDetails details;

        var result = Create(record, AuditChangeType.Renamed);

        details = CreateDetailsPropertyChange(Resources2.TextResource54(), GetDestinationPath(record), null);

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Where is passed as ObjectId explicitly. The object type is the same TextResource50 used for
    /// administrator changes.
    /// </summary>
    private ActivityRecord DoProcessSiteCollectionCreated(SharePointAuditRecord record)
    {
        var result = CreateNewAuditRecord(
            record, AuditChangeType.Added, Resources2.TextResource50(), true, null, record.ObjectId, false, null, null,
            null, true);

        result.Details = CreateDetails(record.UserAgent, null);

        return result;
    }

    /// <summary>
    /// The copy's destination file name is the new value; there is no old value.
    /// </summary>
    private ActivityRecord DoProcessCopied(SharePointFileOperationsAuditRecord record)
    {
        RecordDetails details;

        var result = Create(record, AuditChangeType.Copied);

        details = CreateDetailsPropertyChange(Resources2.TextResource23(), record.DestinationFileName, null);

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Records the file's label as a name-value plus a fixed state change from ResourceText44 to
    /// ResourceText17. The applied handler records the opposite direction, and both read
    /// SourceLabel for the name-value.
    /// </summary>
    private ActivityRecord DoProcessSensitivityLabelRemoved(SharePointFileOperationsAuditRecord record)
    {
        var result = Create(record, AuditChangeType.Modified);

        var details = new RecordDetails
        {
            NameValueProperties = new[]
            {
                new PropertyNameValue
                {
                    Name = Resources2.TextResource39(),
                    InternalName = Resources2.TextResource39(),
                    Value = record.SourceLabel
                }
            },
            Changes = new[]
            {
                new PropertyChange
                {
                    Name = LocalizedStrings.ResourceText25(),
                    InternalName = LocalizedStrings.ResourceText25(),
                    NewValue = LocalizedStrings.ResourceText17(),
                    OldValue = LocalizedStrings.ResourceText44()
                }
            }
        };

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// An empty or null label on either side is replaced by ResourceText10, so neither side of the
    /// change is blank. For example, SourceLabel "" and DestinationLabel "B" give old
    /// ResourceText10 and new "B".
    /// </summary>
    private ActivityRecord DoProcessSensitivityLabelChanged(SharePointFileOperationsAuditRecord record)
    {
        var result = Create(record, AuditChangeType.Modified);

        string detailsSourceLabelName;
        detailsSourceLabelName = string.IsNullOrEmpty(record.SourceLabel)
            ? LocalizedStrings.ResourceText10()
            : record.SourceLabel;

        var detailsTargetLabelName = !string.IsNullOrEmpty(record.DestinationLabel)
            ? record.DestinationLabel
            : LocalizedStrings.ResourceText10();

        RecordDetails details = CreateDetailsPropertyChange(
            Resources2.TextResource39(), detailsTargetLabelName, detailsSourceLabelName);

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    private ActivityRecord DoProcessSensitivityLabelApplied(SharePointFileOperationsAuditRecord record)
    {
        var result = Create(record, AuditChangeType.Modified);

        var details = new RecordDetails
        {
            NameValueProperties = new[]
            {
                new PropertyNameValue
                {
                    Name = Resources2.TextResource39(),
                    InternalName = Resources2.TextResource39(),
                    Value = record.SourceLabel
                }
            },
            Changes = new[]
            {
                new PropertyChange
                {
                    Name = LocalizedStrings.ResourceText25(),
                    InternalName = LocalizedStrings.ResourceText25(),
                    NewValue = LocalizedStrings.ResourceText44(),
                    OldValue = LocalizedStrings.ResourceText17()
                }
            }
        };

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Takes the modified property named ResourceText19 and uses its NewValue as the group path.
    /// With no such property there is no record, and details carry only the source property.
    /// </summary>
    private ActivityRecord DoProcessGroupAdded(SharePointAuditRecord record)
    {
        var modifiedProperty = record.ModifiedProperties.FirstOrDefault(
            m => m.Name.Equals(LocalizedStrings.ResourceText19()));
        if (modifiedProperty == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Added, Resources2.TextResource20(), true, modifiedProperty.NewValue, null, false,
            null, null, null, false);

        result.Details = CreateDetails(record.UserAgent, null);

        return result;
    }

    /// <summary>
    /// Like GroupAdded but recorded as Modified. The details carry the new value as a property
    /// change with no old value.
    /// </summary>
    private ActivityRecord DoProcessGroupUpdated(SharePointAuditRecord record)
    {
        RecordDetails details;

        var modifiedProperty = record.ModifiedProperties.FirstOrDefault(
            m => m.Name.Equals(LocalizedStrings.ResourceText19()));
        if (modifiedProperty == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, Resources2.TextResource20(), true, modifiedProperty.NewValue, null,
            false, null, null, null, false);

        details = CreateDetailsPropertyChange(LocalizedStrings.ResourceText19(), modifiedProperty.NewValue, null);

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// The expiration from EventData is required. The details list the invited target and that
    /// expiration as two name-values.
    /// </summary>
    private ActivityRecord DoProcessAccessInvitationCreated(SharePointSharingAuditRecord record)
    {
        var expiration = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText11());
        if (expiration == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Added, Resources2.TextResource45(), true, null, GetTargetUrl(record), false, null,
            null, null, true);

        RecordDetails details;
        var props = new RecordDetails
        {
            NameValueProperties = new[]
            {
                new PropertyNameValue
                {
                    Name = Resources2.TextResource43(),
                    InternalName = Resources2.TextResource43(),
                    Value = record.TargetUserOrGroupName
                },
                new PropertyNameValue
                {
                    Name = Resources2.TextResource16(),
                    InternalName = Resources2.TextResource16(),
                    Value = expiration
                }
            }
        };

        details = props;
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Needs no event data; the target name is the only detail beyond the source property.
    /// </summary>
    private ActivityRecord DoProcessAccessInvitationRevoked(SharePointSharingAuditRecord record)
    {
        RecordDetails details;

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Removed, Resources2.TextResource45(), true, null, GetTargetUrl(record), false,
            null, null, null, true);

        details = CreateDetailsNameValue(Resources2.TextResource43(), record.TargetUserOrGroupName);
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Access requests share the object type TextResource01 across created, rejected and updated.
    /// Only creation needs the expiration from EventData.
    /// </summary>
    private ActivityRecord DoProcessAccessRequestCreated(SharePointSharingAuditRecord record)
    {
        var expiration = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText11());
        if (expiration == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Added, Resources2.TextResource01(), true, null, GetTargetUrl(record), false, null,
            null, null, true);

        RecordDetails details = CreateDetailsNameValue(Resources2.TextResource16(), expiration);
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    private ActivityRecord DoProcessAccessRequestRejected(SharePointSharingAuditRecord record)
    {
        RecordDetails details;

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Removed, Resources2.TextResource01(), true, null, GetTargetUrl(record), false,
            null, null, null, true);

        details = CreateDetailsNameValue(Resources2.TextResource36(), record.TargetUserOrGroupName);
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// The change keeps the modified property's own Name rather than a display name, with both its
    /// new and old values.
    /// </summary>
    private ActivityRecord DoProcessAccessRequestUpdated(SharePointSharingAuditRecord record)
    {
        RecordDetails details;

        var changedProperty = record.ModifiedProperties.FirstOrDefault(
            m => m.Name.Equals(LocalizedStrings.ResourceText12()));

        if (changedProperty == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, Resources2.TextResource01(), true, null, GetTargetUrl(record), false,
            null, null, null, true);

        details = CreateDetailsPropertyChange(
            changedProperty.Name, changedProperty.NewValue, changedProperty.OldValue);

        result.Details = CreateDetails(record.UserAgent, details);
        return result;
    }

    /// <summary>
    /// Where is the trimmed site URL when set, otherwise the host of ObjectId; details carry only
    /// the source property.
    /// </summary>
    private ActivityRecord DoProcessSiteDeleted(SharePointAuditRecord record)
    {
        var result = CreateNewAuditRecord(
            record, AuditChangeType.Removed, null, true, null, GetTargetUrl(record), false, null, null, null, true);

        result.Details = CreateDetails(record.UserAgent, null);

        return result;
    }

    /// <summary>
    /// All three EventData values are required. A matching buffered copy-start record, if any,
    /// supplies the workstation IP in place of this record's ClientIP and is removed from the
    /// buffer. The third value becomes the account name and the source site URL becomes Url. The
    /// change records the source file name as new value and the source site URL as old.
    /// </summary>
    private ActivityRecord DoProcessSharedFileCopied(SharePointAuditRecord record)
    {
        var sourceSiteUrl = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText15());
        var sourceFileName = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText20());
        var otherData = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText30());
        if (sourceSiteUrl == null || sourceFileName == null || otherData == null)
        {
            return null;
        }

        // Stays this record's own ClientIP when no start record matches, for example when the
        // start was visited after this record, was pruned as expired, or was seen by another
        // instance.
        var workstation = record.ClientIP;
        var connectedRecord = FindConnectedSaveItem(record, sourceSiteUrl, sourceFileName, otherData);
        if (connectedRecord != null)
        {
            workstation = connectedRecord.ClientIP;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Copied, null, true, null, GetTargetUrl(record), false, otherData, workstation,
            sourceSiteUrl, true);

        RecordDetails details =
            CreateDetailsPropertyChange(Resources2.TextResource23(), sourceFileName, sourceSiteUrl);

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Only the two watched properties count; if neither changed there is no record. The details'
    /// name-values are replaced by one naming the invited target, while the changes found by
    /// IsChangeContainsProperties are kept.
    /// </summary>
    private ActivityRecord DoProcessAccessInvitationUpdated(SharePointSharingAuditRecord record)
    {
        ActivityRecord result = null;

        var properties = new Dictionary<string, string>
        {
            { LocalizedStrings.ResourceText12(), Resources2.TextResource17() },
            { LocalizedStrings.ResourceText35(), Resources2.TextResource46() }
        };

        RecordDetails details;
        if (IsChangeContainsProperties(record.ModifiedProperties, properties, out details))
        {
            result = CreateNewAuditRecord(
                record, AuditChangeType.Modified, Resources2.TextResource45(), true, null, GetTargetUrl(record),
                false, null, null, null, true);

            if (details == null)
            {
                details = new RecordDetails();
            }

            details.NameValueProperties =
                CreateDetailsNameValue(Resources2.TextResource43(), record.TargetUserOrGroupName).NameValueProperties;
            result.Details = CreateDetails(record.UserAgent, details);
        }

        return result;
    }

    /// <summary>
    /// Always produces a record. The link type from EventData is shown as found, or as a
    /// concatenation of fixed resources for two known values. When the key is missing, the shown
    /// value is empty.
    /// </summary>
    private ActivityRecord DoProcessAccessInvitationExpired(SharePointSharingAuditRecord record)
    {
        var linkType = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText24());

        var linkTypeName = linkType ?? string.Empty;
        if (linkType == LocalizedStrings.ResourceText08())
        {
            linkTypeName = Resources2.TextResource14() + Resources2.TextResource32();
        }
        else if (linkType == LocalizedStrings.ResourceText09())
        {
            linkTypeName = Resources2.TextResource14() + Resources2.TextResource50();
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Removed, Resources2.TextResource45(), true, null, GetTargetUrl(record), false,
            null, null, null, true);

        RecordDetails details = CreateDetailsNameValue(LocalizedStrings.ResourceText24(), linkTypeName);
        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Records only when one of the two watched policy properties changed; Where is the host of
    /// ObjectId.
    /// </summary>
    private ActivityRecord DoProcessSharingPolicyChanged(SharePointAuditRecord record)
    {
        ActivityRecord result = null;

        var properties = new Dictionary<string, string>
        {
            { LocalizedStrings.ResourceText27(), Resources2.TextResource04() },
            { LocalizedStrings.ResourceText26(), Resources2.TextResource15() }
        };

        RecordDetails details;
        if (IsChangeContainsProperties(record.ModifiedProperties, properties, out details))
        {
            result = CreateNewAuditRecord(
                record, AuditChangeType.Modified, null, true, null, null, true, null, null, null, true);
            result.Details = CreateDetails(record.UserAgent, details);
        }

        return result;
    }

    /// <summary>
    /// Tracks a single named modified property and shows it under TextResource06 with its new and
    /// old values.
    /// </summary>
    private ActivityRecord DoProcessSharingSettingChanged(SharePointAuditRecord record)
    {
        RecordDetails details;

        var changedProperty = record.ModifiedProperties.FirstOrDefault(
            m => m.Name.Equals(LocalizedStrings.ResourceText18()));

        if (changedProperty == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, null, true, null, null, true, null, null, null, true);

        details = CreateDetailsPropertyChange(
            Resources2.TextResource06(), changedProperty.NewValue, changedProperty.OldValue);

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    private ActivityRecord DoProcessPermissionLevelAdded(SharePointAuditRecord record)
    {
        return CreatePermissionLevelRecord(record, AuditChangeType.Added);
    }

    private ActivityRecord DoProcessPermissionLevelRemoved(SharePointAuditRecord record)
    {
        return CreatePermissionLevelRecord(record, AuditChangeType.Removed);
    }

    /// <summary>
    /// Added and removed permission levels need both the level and a name from EventData. The name
    /// becomes ObjectPath, ObjectId becomes Where, and the level is shown as a name-value.
    /// </summary>
    private ActivityRecord CreatePermissionLevelRecord(SharePointAuditRecord record, AuditChangeType auditChangeType)
    {
        var permissionLevel = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText03());
        if (permissionLevel == null)
        {
            return null;
        }

        var name = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText21());
        if (name == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, auditChangeType, Resources2.TextResource34(), true, name, record.ObjectId, false, null, null, null,
            true);

        RecordDetails details = CreateDetailsNameValue(Resources2.TextResource35(), permissionLevel);

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// The modified level is read from ModifiedProperties under the same key that the added and
    /// removed cases read from EventData. The name still comes from EventData, and both must be
    /// present.
    /// </summary>
    private ActivityRecord DoProcessPermissionLevelModified(SharePointAuditRecord record)
    {
        var modifiedProperty = record.ModifiedProperties.FirstOrDefault(
            m => m.Name.Equals(LocalizedStrings.ResourceText03()));
        if (modifiedProperty == null)
        {
            return null;
        }

        var name = GetItemFromEventData(record.EventData, LocalizedStrings.ResourceText21());
        if (name == null)
        {
            return null;
        }

        var result = CreateNewAuditRecord(
            record, AuditChangeType.Modified, Resources2.TextResource34(), true, name, record.ObjectId, false, null,
            null, null, true);

        RecordDetails details = CreateDetailsPropertyChange(
            Resources2.TextResource35(), modifiedProperty.NewValue, modifiedProperty.OldValue);

        result.Details = CreateDetails(record.UserAgent, details);

        return result;
    }

    /// <summary>
    /// Default builder for file operations. Where is SiteUrl, falling back to ObjectId when SiteUrl
    /// is null because CreateNewAuditRecord uses where ?? ObjectId. Url is ObjectId without its
    /// query, and the details carry only the source property.
    /// </summary>
    private ActivityRecord Create(SharePointFileOperationsAuditRecord record, AuditChangeType auditChangeType)
    {
        var result = CreateNewAuditRecord(
            record, auditChangeType, null, true, null, record.SiteUrl, false, null, null, null, true);

        result.Details = CreateDetails(record.UserAgent, null);

        return result;
    }

    /// <summary>
    /// Both overloads pick the trimmed SiteUrl when present. An empty or null SiteUrl falls back to
    /// the scheme and host of ObjectId.
    /// </summary>
    private string GetTargetUrl(SharePointAuditRecord record)
    {
        return string.IsNullOrEmpty(record.SiteUrl)
            ? GetFullUrl(record.ObjectId)
            : RemoveQueryStringAndWhereSlash(record.SiteUrl);
    }

    private string GetTargetUrl(SharePointSharingAuditRecord record)
    {
        return string.IsNullOrEmpty(record.SiteUrl)
            ? GetFullUrl(record.ObjectId)
            : RemoveQueryStringAndWhereSlash(record.SiteUrl);
    }

    /// <summary>
    /// Builder used by every handler. A record with any taxonomies becomes a
    /// SensitiveActivityRecord; otherwise it is a plain ActivityRecord, and each call gets a fresh
    /// CorrelationId. Each optional argument overrides one part: type the object type, objectPath
    /// the path, where the location, accountName the account, workstation the client IP and url the
    /// Url. Url is set only when setUrl is true.
    /// </summary>
    private ActivityRecord CreateNewAuditRecord(
        SharePointBaseAuditRecord record,
        AuditChangeType auditChangeType,
        string type = null,
        bool addItemNameToObjectType = false,
        string objectPath = null,
        string where = null,
        bool useHostAsWhere = false,
        string accountName = null,
        string workstation = null,
        string url = null,
        bool setUrl = false)
    {
        var target = where ?? record.ObjectId;
        // A null Taxonomies and an empty one both count as no taxonomies.
        var hasTaxonomies = record.Taxonomies != null && record.Taxonomies.Any();

        ActivityRecord result = hasTaxonomies
            ? new SensitiveActivityRecord(monitorId, managedObject, (int)auditChangeType, record.GetCreationTime())
            : new ActivityRecord(monitorId, managedObject, (int)auditChangeType, record.GetCreationTime());

        result.CorrelationId = Guid.NewGuid();
        // An explicit type wins. Otherwise the item type is used, mapped through
        // GetChangeActionTypeStringByObjType only when addItemNameToObjectType is true.
        result.ObjectType = type ?? (addItemNameToObjectType
            ? GetChangeActionTypeStringByObjType(record.ItemType)
            : record.ItemType);
        result.ObjectPath = RemoveQueryStringAndWhereSlash(objectPath ?? record.ObjectId);
        // With useHostAsWhere, a parsable URI is cut to scheme and host. Otherwise only the query
        // string and trailing slashes are removed.
        result.Where = useHostAsWhere
            ? GetFullUrl(target)
            : RemoveQueryStringAndWhereSlash(target);

        // The identity helper keeps null as null, so a missing accountName falls back to UserId.
        // An empty accountName stays empty and does not fall back.
        result.Account = new Account { Name = FixWhoSpecialCase(accountName) ?? FixWhoSpecialCase(record.UserId) };
        result.NetworkInfoItems = new[] { new NetworkInfo { Workstation = workstation ?? record.ClientIP } };
        // All records from one instance carry the same audit item value and node type.
        result.AuditItemValue = userAgentUrl;
        result.AuditItemType = SpaOnlineCollectorNode.ScopeItems.Item.NodeType;
        if (setUrl)
        {
            result.Url = RemoveQueryStringAndWhereSlash(url ?? record.ObjectId);
        }

        // Only the sensitive variant stores the taxonomies; the plain record never receives them.
        if (hasTaxonomies && result is SensitiveActivityRecord sensitiveActivityRecord)
        {
            sensitiveActivityRecord.Taxonomies = record.Taxonomies;
            result = sensitiveActivityRecord;
        }
        return result;
    }

    /// <summary>
    /// Any identity starting with "urn:" is replaced by one fixed resource string; null, empty and
    /// other values pass through unchanged. StartsWith with a string argument compares using the
    /// current culture.
    /// </summary>
    private static string FixWhoSpecialCase(string x)
    {
        if (string.IsNullOrEmpty(x))
        {
            return x;
        }

        if (x.StartsWith("urn:"))
        {
            return ResourceStrings.GetString(977380305);
        }

        return x;
    }

    private RecordDetails CreateDetails(
        string sourceLabel,
        IEnumerable<PropertyValue> properties,
        IEnumerable<PropertyChange> changes,
        IEnumerable<PropertyMultipleChange> multipleChanges,
        IEnumerable<DynamicPropertyChange> dynamicPropertyChanges,
        IEnumerable<PropertyNameChange> propertyNameChanges,
        IEnumerable<AttemptPropertyChange> attemptPropertyChanges,
        IEnumerable<PropertyNameValue> nameValueProperties,
        IEnumerable<PropertyErrorCauseMessage> errorCauseMessages)
    {
        var details = new RecordDetails
        {
            NameValueProperties = GetAuditSourceProperties(
                sourceLabel, nameValueProperties),
            Properties = properties,
            Changes = changes,
            MultipleChanges = multipleChanges,
            NameChanges = propertyNameChanges,
            AttemptChanges = attemptPropertyChanges,
            DynamicChanges = dynamicPropertyChanges,
            ErrorCauseMessages = errorCauseMessages
        };
        return details;
    }

    /// <summary>
    /// Every handler passes record.UserAgent as sourceLabel. The result copies each collection
    /// reference from sourceDetails, or null when sourceDetails is null, and places the user-agent
    /// source property ahead of any name-value properties.
    /// </summary>
    private RecordDetails CreateDetails(
        string sourceLabel,
        RecordDetails sourceDetails = null)
    {
        var details = new RecordDetails
        {
            NameValueProperties = GetAuditSourceProperties(
                sourceLabel,
                sourceDetails?.NameValueProperties),
            Properties = sourceDetails?.Properties,
            Changes = sourceDetails?.Changes,
            MultipleChanges = sourceDetails?.MultipleChanges,
            NameChanges = sourceDetails?.NameChanges,
            AttemptChanges = sourceDetails?.AttemptChanges,
            DynamicChanges = sourceDetails?.DynamicChanges,
            ErrorCauseMessages = sourceDetails?.ErrorCauseMessages
        };
        return details;
    }

    /// <summary>
    /// Builds the user-agent source property and puts it first. It is present even when the
    /// processed user agent is an empty string.
    /// </summary>
    private IEnumerable<PropertyNameValue> GetAuditSourceProperties
        (string sourceLabel, IEnumerable<PropertyNameValue> properties)
    {
        var sourceProp = CreateDetailsNameValue(
            Resources2.TextResource08(), ProcessUserAgentString(sourceLabel)).NameValueProperties.FirstOrDefault();
        // Handler name-values, if any, follow the source property in their original order.
        var result = new List<PropertyNameValue> { sourceProp };
        if (properties != null)
        {
            result.AddRange(properties);
        }

        return result;
    }

    /// <summary>
    /// Returns an empty string when no processor was given or the processor returns null; otherwise
    /// the string form of the processor's result.
    /// </summary>
    private string ProcessUserAgentString(string content)
    {
        var result = userAgentProcessor?.Process(content);
        return result?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// Each of these helpers builds a RecordDetails with a single entry whose Name and InternalName
    /// are the same string.
    /// </summary>
    private static RecordDetails CreateDetailsMultipleChange(string internalName, string addedValue, string removedValue)
    {
        return new RecordDetails
        {
            MultipleChanges = new[]
            {
                new PropertyMultipleChange
                {
                    Name = internalName,
                    InternalName = internalName,
                    AddedValues = addedValue,
                    RemovedValues = removedValue
                }
            }
        };
    }

    private static RecordDetails CreateDetailsNameValue(string fieldName, string fieldValue)
    {
        return new RecordDetails
        {
            NameValueProperties = new[]
            {
                new PropertyNameValue
                {
                    Name = fieldName,
                    InternalName = fieldName,
                    Value = fieldValue
                }
            }
        };
    }

    private static RecordDetails CreateDetailsPropertyChange(string fieldName, string newValue, string oldValue)
    {
        return new RecordDetails
        {
            Changes = new[]
            {
                new PropertyChange
                {
                    Name = fieldName,
                    InternalName = fieldName,
                    NewValue = newValue,
                    OldValue = oldValue
                }
            }
        };
    }

    /// <summary>
    /// Checks each watched property (dictionary key) against the first modified property of that
    /// name. When new and old values differ by ordinal comparison, it records a change under the
    /// display name (dictionary value); two nulls count as equal. Returns true with details holding
    /// only Changes if at least one differed, otherwise false with details null. For example,
    /// watched keys P and Q, with P changed from "1" to "2" and Q absent, give one change named
    /// after P's value.
    /// </summary>
    private static bool IsChangeContainsProperties(
        IEnumerable<ModifiedProperty> changes, Dictionary<string, string> properties, out RecordDetails details)
    {
        details = null;

        if (null == changes)
        {
            return false;
        }

        var any = false;
        // The input is materialized once, so each lookup below works on the same list instead of
        // re-enumerating the source.
        var ch = changes.ToList();
        var propNames = new List<PropertyChange>();
        if (!CollectionHelpers.HasItems(ch))
        {
            return false;
        }

        foreach (var prop in properties)
        {
            var exprop = ch.FirstOrDefault(m => m.Name.Equals(prop.Key));
            if (null != exprop)
            {
                // A watched property present with an unchanged value adds nothing, so a record
                // listing only unchanged values returns false.
                if (!string.Equals(exprop.NewValue, exprop.OldValue))
                {
                    any = true;
                    propNames.Add(new PropertyChange
                    {
                        Name = prop.Value,
                        InternalName = prop.Value,
                        NewValue = exprop.NewValue,
                        OldValue = exprop.OldValue
                    });
                }
            }
        }

        if (any)
        {
            details = new RecordDetails
            {
                Changes = propNames
            };
        }

        return any;
    }

    /// <summary>
    /// Cuts everything from the first '?' and then all trailing slashes, so "/sites/a//?v=1"
    /// becomes "/sites/a". Null and empty are returned as given.
    /// </summary>
    private static string RemoveQueryStringAndWhereSlash(string fileStrategyWhere)
    {
        if (string.IsNullOrEmpty(fileStrategyWhere))
        {
            return fileStrategyWhere;
        }

        var index = fileStrategyWhere.IndexOf('?');
        if (index != -1)
        {
            fileStrategyWhere = fileStrategyWhere.Remove(index);
        }

        return fileStrategyWhere.TrimEnd('/');
    }

    private static string GetFullUrl(string address)
    {
        if (string.IsNullOrEmpty(address))
        {
            return address;
        }

        Uri uri = null;

        try
        {
            uri = new Uri(address);
        }
        catch (UriFormatException)
        {
            return address;
        }

        if (uri == null)
        {
            return null;
        }

        return uri.GetLeftPart(UriPartial.Authority);
    }

    /// <summary>
    /// String concatenation turns null parts into empty text, so a null who gives " (email)".
    /// </summary>
    private static string CreateUserFriendlyName(string who, string email)
    {
        return who + " (" + email + ")";
    }

    /// <summary>
    /// Three-part form "who (email) (url)", used for company links with a label, an id and a value.
    /// </summary>
    private static string CreateUserFriendlyName(string who, string email, string url)
    {
        var result = who + " (" + email + ") (" + url + ")";
        return result;
    }

    /// <summary>
    /// Builds a pattern from three resource fragments with itemName inserted twice, then returns
    /// the first capture group of the first match. Null or empty input returns null. A new Regex is
    /// constructed on every call, so each lookup pays the pattern parsing cost again.
    /// </summary>
    private static string GetItemFromEventData(string eventData, string itemName)
    {
        if (string.IsNullOrEmpty(eventData) || string.IsNullOrEmpty(itemName))
        {
            return null;
        }

        var regex = new Regex(
            ResourceStrings.GetString(977381194) + itemName + ResourceStrings.GetString(977381202) + itemName +
            ResourceStrings.GetString(977381219));
        var matches = regex.Match(eventData);
        if (matches.Groups.Count > 1)
        {
            return matches.Groups[1].Value;
        }

        return null;
    }

    /// <summary>
    /// Maps three specific item types to other localized names. Any other value, as well as null or
    /// empty, is returned unchanged.
    /// </summary>
    private static string GetChangeActionTypeStringByObjType(string objType)
    {
        var whatOrType = objType;
        if (string.IsNullOrEmpty(whatOrType))
        {
            return objType;
        }

        if (whatOrType.Equals(LocalizedStrings.ResourceText13()))
        {
            return LocalizedStrings.ResourceText05();
        }

        if (objType.Equals(LocalizedStrings.ResourceText45()))
        {
            return LocalizedStrings.ResourceText36();
        }

        if (objType.Equals(LocalizedStrings.ResourceText07()))
        {
            return LocalizedStrings.ResourceText06();
        }

        return objType;
    }

    /// <summary>
    /// Joins the relative URL and the file name with a resource separator; if either part is null,
    /// the result is null.
    /// </summary>
    private static string GetDestinationPath(SharePointFileOperationsAuditRecord record)
    {
        if (record.DestinationRelativeUrl == null || record.DestinationFileName == null)
        {
            return null;
        }

        return record.DestinationRelativeUrl + ResourceStrings.GetString(977381227) + record.DestinationFileName;
    }

    /// <summary>
    /// Expired entries are pruned before each add, so the buffer shrinks only on adds and on
    /// matches.
    /// </summary>
    private void AddSharedRecord(SharePointAuditRecord record)
    {
        RemoveExpiredSharedRecords();
        sharedRecords.Add(record);
    }

    /// <summary>
    /// Among buffered start records related to this copy, picks the one created closest before or
    /// at the copy's time; later ones are ignored. Ties keep the first one found, since only a
    /// strictly smaller span replaces the current match. Example: a copy at 10:05 with starts at
    /// 10:00, 10:03 and 10:07 picks 10:03, a span of two minutes.
    /// </summary>
    private SharePointBaseAuditRecord FindConnectedSaveItem(
        SharePointBaseAuditRecord record, string sharePointUrl, string fileName, string otherData)
    {
        SharePointAuditRecord matchedItem = null;

        TimeSpan resultTimeSpan;
        var recordTime = record.GetCreationTime();
        var minSpan = TimeSpan.MaxValue;

        foreach (var item in sharedRecords)
        {
            if (!IsUnrelatedSharedRecord(record, item, sharePointUrl, fileName, otherData))
            {
                var itemTime = item.GetCreationTime();
                resultTimeSpan = recordTime.Subtract(itemTime);
                // A start created after the copy gives a negative span and is never chosen.
                if (resultTimeSpan < TimeSpan.Zero)
                {
                    continue;
                }

                if (matchedItem == null || resultTimeSpan < minSpan)
                {
                    matchedItem = item;
                    minSpan = resultTimeSpan;
                }
            }
        }

        if (matchedItem != null)
        {
            // The matched start is removed so it cannot supply its IP to a second copy.
            sharedRecords.Remove(matchedItem);
        }

        return matchedItem;
    }

    /// <summary>
    /// A start record is related only when its Site, OrganizationId and ObjectId equal the copy's.
    /// Its own EventData must also yield the same source URL, file name and third value. A null
    /// among the copy's values makes every start unrelated.
    /// </summary>
    private bool IsUnrelatedSharedRecord(SharePointBaseAuditRecord record, SharePointAuditRecord item,
        string sharePointUrl, string fileName, string otherData)
    {
        if (!item.Site.Equals(record.Site) ||
            !item.OrganizationId.Equals(record.OrganizationId) ||
            !item.ObjectId.Equals(record.ObjectId))
        {
            return true;
        }

        var url = GetItemFromEventData(item.EventData, LocalizedStrings.ResourceText15());
        var name = GetItemFromEventData(item.EventData, LocalizedStrings.ResourceText20());
        var data = GetItemFromEventData(item.EventData, LocalizedStrings.ResourceText30());
        if (sharePointUrl == null ||
            fileName == null ||
            otherData == null ||
            !sharePointUrl.Equals(url) ||
            !fileName.Equals(name) ||
            !otherData.Equals(data))
        {
            return true;
        }

        return false;
    }

    private void RemoveExpiredSharedRecords()
    {
        // Iterates a snapshot via ToList because entries are removed from the list during the
        // loop.
        foreach (var item in sharedRecords.ToList())
        {
            // Age is measured against the current UTC clock, so a record whose creation time lies
            // ahead of it has negative age and stays.
            var age = DateTime.UtcNow - item.GetCreationTime();
            if (age.TotalDays > sharedRecordsRemovingPeriod.TotalDays)
            {
                sharedRecords.Remove(item);
            }
        }
    }

    /// <summary>
    /// Operations let through in Teams mode: sharing set and revoke, anonymous, company and secure
    /// link operations, and inheritance changes. CompanyLinkRemoved, CompanyLinkUsed, invitation,
    /// access and group operations are not in the list.
    /// </summary>
    private static bool IsTeamsOperation(SharePointSharingAuditRecord record)
    {
        switch (record.GetOperation())
        {
            case Operation.SharingSet:
            case Operation.SharingRevoked:
            case Operation.AnonymousLinkCreated:
            case Operation.AnonymousLinkUsed:
            case Operation.AnonymousLinkRemoved:
            case Operation.CompanyLinkCreated:
            case Operation.CompanyLinkUpdated:
            case Operation.SecureLinkCreated:
            case Operation.SecureLinkDeleted:
            case Operation.SecureLinkUsed:
            case Operation.SecureLinkUpdated:
            case Operation.AddedToSecureLink:
            case Operation.RemovedFromSecureLink:
            case Operation.SharingInheritanceBroken:
            case Operation.SharingInheritanceReset:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Asks the Teams search service for the team at the record's Where and Time. A null record, a
    /// missing provider or service, or no team gives null, which the callers treat as no record.
    /// Otherwise new details keep the existing name-values, append team name, id and group mail,
    /// and copy every other collection.
    /// </summary>
    private ActivityRecord AddGroupInfo(ActivityRecord record)
    {
        if (record == null)
        {
            return null;
        }

        var teamsSearchService = sharePointServiceProvider?.GetTeamsSearchService();
        var teamInfo = teamsSearchService?.GetTeamInfo(record.Where, record.Time);
        if (teamInfo == null)
        {
            return null;
        }

        // If Details is not a RecordDetails, the new details hold only the three team properties.
        var recordDetails = record.Details as RecordDetails;
        IEnumerable<PropertyNameValue> properties = null;
        if (recordDetails != null)
        {
            properties = recordDetails.NameValueProperties;
        }

        var recordProperties = properties;
        List<PropertyNameValue> propList = new List<PropertyNameValue>();
        if (recordProperties != null)
        {
            propList.AddRange(recordProperties);
        }

        // Team properties come after the user-agent source property and any name-values the
        // handler added.
        propList.Add(new PropertyNameValue
        {
            InternalName = ResourceStrings.GetString(977381235),
            Name = ResourceStrings.GetString(977381235),
            Value = teamInfo.Name
        });
        propList.Add(new PropertyNameValue
        {
            InternalName = ResourceStrings.GetString(977381251),
            Name = ResourceStrings.GetString(977381251),
            Value = teamInfo.Id
        });
        propList.Add(new PropertyNameValue
        {
            InternalName = ResourceStrings.GetString(977381261),
            Name = ResourceStrings.GetString(977381261),
            Value = teamInfo.GroupMail
        });

        RecordDetails newRecordDetails = new RecordDetails
        {
            NameValueProperties = propList,
            Properties = recordDetails?.Properties,
            Changes = recordDetails?.Changes,
            MultipleChanges = recordDetails?.MultipleChanges,
            NameChanges = recordDetails?.NameChanges,
            AttemptChanges = recordDetails?.AttemptChanges,
            DynamicChanges = recordDetails?.DynamicChanges,
            ErrorCauseMessages = recordDetails?.ErrorCauseMessages
        };
        // Details is replaced on the same record object, which is returned rather than copied.
        record.Details = newRecordDetails;

        return record;
    }
}
