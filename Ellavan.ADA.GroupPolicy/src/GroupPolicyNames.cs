// Names this part's files use and no file of the tree holds, written from their callers. Directory
// object class and attribute names are their LDAP names; the product's ids are the group policy
// audited-system GUID (GroupPolicySettings.GroupPolicyAuditedSystemGuid); the other texts are hidden
// in the product and, as with the string-decoder stand-ins, hold their own name as text.
using System;
using System.Text;
using Ellavan.ADA.Common;
using HtmlAgilityPack;

namespace Ellavan.ADA.GroupPolicy
{
    /// <summary>Keys of the attributes of the AuditCore node a group policy change becomes.</summary>
    internal static class GPOAttributeKeys
    {
        public const string AttrHeaderPattern = "AttrHeader";
        public const string AttrValuePattern = "AttrValue";
        public const string AuditCategory = "AuditCategory";
        public const string AuditItemType = Constants.AuditItemTypeKey;
        public const string AuditItemValue = Constants.AuditItemValueKey;
        public const string AuditManagedObjectGuid = Constants.ManagedObjectGuidKey;
        public const string AuditManagedObjectName = Constants.ManagedObjectDisplayNameKey;
        public const string AuditSystemGuid = Constants.AuditSystemGuidKey;
        public const string ChangeType = "ChangeType";
        public const string DuplicateId = Ellavan.ADA.Common.Packages.Constants.DuplicateIdKey;
        public const string GPOName = "GPOName";
        public const string ObjectModificationTime = Constants.ChangeTimeKey;
        public const string ObjectModificationTimeUDT = "ObjectModificationTimeUDT";
        public const string Path = "Path";
        public const string PropertyName = "PropertyName";
        public const string SourceApplication = Ellavan.ADA.Common.Packages.Constants.SourceProductIdKey;
    }

    internal static class GPOAttributeValues
    {
        public const string AuditCategoryGroupPolicy = "GroupPolicy";
    }

    internal static class GPNodeTypes
    {
        public const string ModificationGroupPolicy = "GPChange";
        public const string ModificationGroupPolicyContainer = "GPChangeContainer";
        public const string ModificationGroupPolicyProperty = "GPChangeProperty";
    }

    /// <summary>Trace texts and the display name key of the deleted-policy reader.</summary>
    internal static class Constans
    {
        public const string DisplayNameKey = "displayName";
        public const string AttemptEndWord = "AttemptEndWord";
        public const string CantFindSnapshotForErrorMessage = "CantFindSnapshotForErrorMessage";
        public const string SnapshotNameMessage = "SnapshotNameMessage";
        public const string StartGetChangesMessage = "StartGetChangesMessage";
        public const string TryReadGptBackUpMessage = "TryReadGptBackUpMessage";
    }

    internal static class GpTemplateDetailChangeReaderResources
    {
        public const string AnErrorOccuredOnGpoChangesCollectionFromGpoSnapshot = "AnErrorOccuredOnGpoChangesCollectionFromGpoSnapshot";
        public const string CreatingOfSnapshotGpoChanges = "CreatingOfSnapshotGpoChanges";
        public const string CreatingOfSnapshotGpoChangesFinished = "CreatingOfSnapshotGpoChangesFinished";
        public const string GpoChangesCreatedWithCountFromGpoSnapshotsOfGpo = "GpoChangesCreatedWithCountFromGpoSnapshotsOfGpo";
        public const string GpoChangesCreationForGpo = "GpoChangesCreationForGpo";
    }

    internal static class ActiveDirectoryAttributes
    {
        public const string CommonNameAttribute = "cn";
        public const string DisplayNameAttribute = "displayName";
        public const string DistinguishedNameAttribute = "distinguishedName";
    }

    /// <summary>
    /// The class of the policy objects GpAlertDumpManager names by their display name when they
    /// are removed: the group policy container, the class that holds displayName.
    /// </summary>
    internal static class GpObjectClasses
    {
        public const string GroupPolicyContainer = "groupPolicyContainer";
        public const string GroupPolicyTargetType = GroupPolicyContainer;
    }

    /// <summary>Folders and files of a group policy snapshot.</summary>
    internal static class GpConstants
    {
        public const string BackupsFolder = "Backups";
        public const string ReportsFolder = "Reports";
        public const string GPSnapshotCollectInfoFileName = "GPSnapshotCollectInfo.xml";
        public const string DelimeterItemsPath = "\\";
    }

    internal static class OuAttributes
    {
        public const string GpLink = "gPLink";
    }

    internal static class ADPropNames
    {
        public const string cvt_revision_number = "versionNumber";
    }

    internal static class AttributeNames
    {
        public const string VERSIONNUMBER = "versionNumber";
    }

    internal static class AdObjectType
    {
        public const string GroupPolicy = "groupPolicyContainer";
        public const string GroupPolicyContainer = "groupPolicyContainer";
        public const string OrganizationalUnit = "organizationalUnit";
    }

    internal static class AdAttribute
    {
        public const string GroupPolicyOptions = "gPOptions";
    }

    internal static class ObjectTypes
    {
        public const string GROUP_POLICY_OBJECT = "groupPolicyContainer";
    }

    internal static class ObjectProperties
    {
        public const string GPO_NAME = "Unique ID";
    }

    internal static class LinkObjectPathPrefixes
    {
        public const string GposPath = "organizationalUnit";
    }

    internal static class ConfigDataAttributeMappings
    {
        public const string LinkAttribute = "gPLink";
    }

    internal static class DirectoryChange
    {
        public const string NotificationAttributeName = "versionNumber";
    }

    internal static class DefaultSubject
    {
        public const string Name = Ellavan.ADA.AuditDataModel.Subject.SystemInitiator;
    }

    internal static class LocalizationResources
    {
        public const string System = Ellavan.ADA.AuditDataModel.Subject.SystemInitiator;
    }

    internal static class WorkflowsGuids
    {
        public const string GPoliciesWorkflowId = "E1713E21-6A4F-4ef5-B01F-28C7F4FBB40C";
    }

    internal static class AuditSystem
    {
        public const string GroupPolicy = WorkflowsGuids.GPoliciesWorkflowId;
    }

    internal static class LicenseIDs
    {
        public const string SummaryReportGpo = WorkflowsGuids.GPoliciesWorkflowId;
    }

    internal static class DirSyncRecordsConst
    {
        public const string AuditSystemOid = WorkflowsGuids.GPoliciesWorkflowId;
    }

    internal static class ADQueryServiceProductInfo
    {
        public static readonly Guid ProductId = new Guid(WorkflowsGuids.GPoliciesWorkflowId);
    }

    internal static class SubsystemNames
    {
        public const string GroupPolicy = "GroupPolicy";
    }

    internal static class CommonResourceIds
    {
        public const string AdCollectionCollectorName = "AdCollectionCollectorName";
        public const string AdCollectionServiceImpersonatorName = "AdCollectionServiceImpersonatorName";
    }

    internal static class DataSourceProvider
    {
        public const eSessionProvider GroupPolicySnapshotProvider = eSessionProvider.GroupPolicy;
    }

    internal static class RepositoryFiles
    {
        public const string SnapshotIndex = "gps";
    }

    internal static class RawBackupManager
    {
        internal static class AdObjectAttributes
        {
            public const string NtSecurityDescriptor = "nTSecurityDescriptor";
        }
    }

    internal enum ProductType
    {
        ptGroupPolicy = 3
    }

    /// <summary>The text of a report cell: entities decoded, outer white space trimmed.</summary>
    internal static class HtmlNodeExtensions
    {
        public static string InnerText(HtmlNode node)
        {
            return node == null ? string.Empty : HtmlEntity.DeEntitize(node.InnerText).Trim();
        }
    }

    /// <summary>Texts of the report parser and the GPO reader (hidden in the product).</summary>
    internal static class Strings
    {
        public const string FilePathExcludedGPOSettings = "FilePathExcludedGPOSettings";
        public const string MustReadPropertyForGPO = "MustReadPropertyForGPO";
        public const string ReportValueArrows2 = "ReportValueArrows2";
        public const string ReportValueBold = "ReportValueBold";
        public const string ReportValueBrowser_Firefox = "ReportValueBrowser_Firefox";
        public const string ReportValueBrowser_IE = "ReportValueBrowser_IE";
        public const string ReportValueCollapsible = "ReportValueCollapsible";
        public const string ReportValueNewItem = "ReportValueNewItem";
        public const string ReportValueNiche = "ReportValueNiche";
        public const string ReportValueRightsAssignemnt = "ReportValueRightsAssignemnt";
        public const string ReportValueUnsupportedOptions = "ReportValueUnsupportedOptions";
    }

    internal static class ResourceStrings
    {
        public const string GpContainerObjectClass = "groupPolicyContainer";
        public const string GpLinkAttribute = "gPLink";
        public const string GpLinkObjectClass = "organizationalUnit";
        public const string GpVersionNumberAttribute = "versionNumber";
        public const string OrganizationalUnitObjectClass = "organizationalUnit";
    }
}
