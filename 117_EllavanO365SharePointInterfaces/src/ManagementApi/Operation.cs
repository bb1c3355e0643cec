namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  /// <summary>
  /// Member names must match the service's operation strings exactly, because GetOperation looks
  /// them up by ToString().
  /// </summary>
  public enum Operation
  {
    /// <summary>
    /// Fallback for any operation string with no matching member; keep it first so its value stays
    /// zero.
    /// </summary>
    Unknown,
    /// <summary>
    /// Values are implicit, so inserting a member in the middle shifts every later number; add new
    /// members at the end.
    /// </summary>
    SiteCollectionAdminAdded,
    SiteCollectionAdminRemoved,
    SharingSet,
    SharingRevoked,
    SharingInvitationAccepted,
    AccessRequestApproved,
    AddedToGroup,
    RemovedFromGroup,
    GroupRemoved,
    CompanyLinkCreated,
    CompanyLinkUsed,
    CompanyLinkRemoved,
    AnonymousLinkCreated,
    AnonymousLinkUpdated,
    AnonymousLinkRemoved,
    AnonymousLinkUsed,
    SharingPolicyChanged,
    FileUploaded,
    FileCheckedIn,
    FileCheckedOut,
    FileCopied,
    FileDownloaded,
    FileDeleted,
    FileModified,
    FileRestored,
    FileMoved,
    FileSyncUploadedFull,
    SiteCollectionCreated,
    FileAccessed,
    FileRenamed,
    FileSyncDownloadedFull,
    FileSyncDownloadedPartial,
    GroupAdded,
    GroupUpdated,
    SharingInvitationCreated,
    SharingInvitationRevoked,
    AccessRequestCreated,
    FileCheckOutDiscarded,
    AccessRequestRejected,
    WebRequestAccessModified,
    WebMembersCanShareModified,
    FolderMoved,
    FolderCreated,
    FolderRenamed,
    FolderDeleted,
    FolderModified,
    FolderRestored,
    FolderCopied,
    SecureLinkCreated,
    SecureLinkDeleted,
    SecureLinkUsed,
    SecureLinkUpdated,
    AddedToSecureLink,
    RemovedFromSecureLink,
    PermissionLevelAdded,
    PermissionLevelModified,
    PermissionLevelRemoved,
    SharingInheritanceReset,
    SharingInheritanceBroken,
    AccessRequestUpdated,
    SharingInvitationUpdated,
    SharingInvitationBlocked,
    SiteDeleted,
    SiteRenamed,
    SiteRenameScheduled,
    FileRecycled,
    FolderRecycled,
    RecordUnlocked,
    RecordLocked,
    ComplianceSettingChanged
  }
}
