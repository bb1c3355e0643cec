// Lost from the tree (hidden resource strings): written from the diff-query callers. The texts are hidden: each key stands as text (the decoder stand-in's rule, StringDecoder.Standin.cs).
namespace Ellavan.O365.AzureAd
{
    internal static class Strings
    {
        internal const string DiffQueryChangeDataType = "DiffQueryChangeDataType";
        internal const string DiffQueryChangeDeleteTime = "DiffQueryChangeDeleteTime";
        internal const string DiffQueryChangeIsDeleted = "DiffQueryChangeIsDeleted";
        internal const string DiffQueryChangeIsSoftDeleted = "DiffQueryChangeIsSoftDeleted";
        internal const string DiffQueryChangeKind = "DiffQueryChangeKind";
        internal const string DiffQueryChangeOdataId = "DiffQueryChangeOdataId";
        internal const string DiffQueryCommonChangeAdd = "DiffQueryCommonChangeAdd";
        internal const string DiffQueryCommonChangeDelete = "DiffQueryCommonChangeDelete";
        internal const string DiffQueryCommonChangeType = "DiffQueryCommonChangeType";
        internal const string DiffQueryCommonChangeUpdate = "DiffQueryCommonChangeUpdate";
        internal const string DiffQueryDataCollectionSettingsDefaultTemplate = "DiffQueryDataCollectionSettingsDefaultTemplate";
        internal const string DiffQueryDataCollectionSettingsInitTime = "DiffQueryDataCollectionSettingsInitTime";
        internal const string DiffQueryDataCollectionSettingsLastTime = "DiffQueryDataCollectionSettingsLastTime";
        internal const string DiffQueryLinkChangeAssociationType = "DiffQueryLinkChangeAssociationType";
        internal const string DiffQueryLinkChangeSource = "DiffQueryLinkChangeSource";
        internal const string DiffQueryLinkChangeSourceType = "DiffQueryLinkChangeSourceType";
        internal const string DiffQueryLinkChangeSourceUri = "DiffQueryLinkChangeSourceUri";
        internal const string DiffQueryLinkChangeTarget = "DiffQueryLinkChangeTarget";
        internal const string DiffQueryLinkChangeTargetType = "DiffQueryLinkChangeTargetType";
        internal const string DiffQueryLinkChangeTargetUri = "DiffQueryLinkChangeTargetUri";
        internal const string DiffQueryLinkChangeUpdate = "DiffQueryLinkChangeUpdate";
        internal const string DiffQueryOdbcNoChangeKindWarning = "DiffQueryOdbcNoChangeKindWarning";
        internal const string DqDiffQueryChunkSettingsFileName = "DqDiffQueryChunkSettingsFileName";
        internal const string DqLinkProcessingPluginName = "DqLinkProcessingPluginName";
        internal const string RollbackDataCollectionSettingsLoadErrorTemplate = "RollbackDataCollectionSettingsLoadErrorTemplate";
    }
    internal static class AzureAdObjectProperties
    {
        internal const string ADOnPremLastSyncDate = "ADOnPremLastSyncDate";
        internal const string IsOnPremise = "IsOnPremise";
        internal const string LastDirSyncTime = "LastDirSyncTime";
        internal const string OnPremisesLastSyncDateTime = "onPremisesLastSyncDateTime";
        internal const string OnPremisesSyncEnabled = "onPremisesSyncEnabled";
    }
    internal static class RbacRoles
    {
        internal const string GlobalReader = "Global Reader";
        internal const string ComplianceManager = "Compliance Administrator";
        internal const string ReportReader = "Reports Reader";
        internal const string SecurityAdministrator = "Security Administrator";
        internal const string SecurityReader = "Security Reader";
        internal const string UsageSummaryReportsReader = "Usage Summary Reports Reader";
        internal const string User = "User";
    }
    internal static class AzureAdConst
    {
        internal const string ServicePrincipal = "ServicePrincipal";
    }
    internal static class MSGraphConst
    {
        internal const string AdministrativeUnitsUrl = "administrativeUnits";
        internal const string GroupsUrl = "groups";
        internal const string UsersUrl = "users";
    }
    internal static class ListsConst
    {
        internal const string InitialHandlerFilterContainer = "InitialHandlerFilterContainer";
        internal const string PortalNameComplex = "PortalNameComplex";
        internal const string PropertyNameContainer = "PropertyNameContainer";
    }
    internal static class ResourceItems
    {
        internal const string DiffQueryEllavanChangeMapping = "DiffQueryEllavanChangeMapping";
        internal const string DiffQueryEllavanTypeMapping = "DiffQueryEllavanTypeMapping";
        internal const string DiffQueryToExchangeAuditLogOperationMapping = "DiffQueryToExchangeAuditLogOperationMapping";
    }
    internal static class AzureADResources
    {
        internal const string BatchResultsSuccessfullyProceeded = "BatchResultsSuccessfullyProceeded";
        internal const string ErrorProcessingGroup = "ErrorProcessingGroup";
        internal const string WaitingResultsFromThreads = "WaitingResultsFromThreads";
    }
    internal static class AzureAdObjectPropertyNames
    {
        internal const string AssignedLicenses = "assignedLicenses";
    }
    internal static class AzureAdObjectPropertiesHelper
    {
        internal const string ObjectTypePropertyName = "ObjectTypePropertyName";
    }
    internal static class AzureAdValueBuilderFactory
    {
        internal const string NoValuePlaceholder = "NoValuePlaceholder";
        internal const string UnsetPlaceholder = "UnsetPlaceholder";
    }
    internal static class AzureApiOptionalParameters
    {
        internal const string ExpandMembers = "members";
    }
    internal static class ChangeValue
    {
        internal const string SuccessfulSyncFromOnPremUser = "SuccessfulSyncFromOnPremUser";
        internal const string UserUnknown = "UserUnknown";
    }
    internal static class ConfigurationMessage
    {
        internal const string BasicCompanyInformationChanged = "BasicCompanyInformationChanged";
        internal const string MaapiLogin_Message = "MaapiLogin_Message";
        internal const string MaapiLogin_Unknown = "MaapiLogin_Unknown";
    }
    internal static class StringResourceKey
    {
        internal const string Error_UnableToGetLinkedObjectAccountFromEvent = "Error_UnableToGetLinkedObjectAccountFromEvent";
        internal const string Error_UnableToGetLinkedObjectNameFromEvent = "Error_UnableToGetLinkedObjectNameFromEvent";
    }
    internal static class KnownResources
    {
        internal const string DuplicatedObjectIdErrorFormat = "DuplicatedObjectIdErrorFormat";
    }
    internal static class LowLevelStrings
    {
        internal const string MfaDisabledTitle = "MfaDisabledTitle";
        internal const string MfaEnabledTitle = "MfaEnabledTitle";
    }
    internal static class SummaryResources
    {
        internal const string SummaryMailCollectorName = "SummaryMailCollectorName";
        internal const string SummaryMailSubjectTemplate = "SummaryMailSubjectTemplate";
    }
    internal static class UsageStatisticsResource
    {
        internal const string AzureAdUsersCounterTrace = "AzureAdUsersCounterTrace";
    }
    internal static class LogonInfoAttributes
    {
        internal const string CLIENT_APPLICATION = "CLIENT_APPLICATION";
    }
    internal static class AuditedObjects
    {
        internal const string USER = "USER";
    }
    internal static class AuditableItemType
    {
        internal const string TAG = "TAG";
    }
    internal static class SubjectTypes
    {
        internal const string User = "User";
    }
    internal static class TeamsConsts
    {
        internal const string TeamsSnapshotMarkerName = "TeamsSnapshotMarkerName";
    }
    internal static class IOHelper
    {
        internal const string NestedSnapshotExtension = ".nested";
    }
    internal static class NameConstants
    {
        internal const string EmailRealtimeChangedUsersPrefix = "EmailRealtimeChangedUsersPrefix";
        internal const string InitialSuffix = "InitialSuffix";
        internal const string SummaryReportChangedUsersPrefix = "SummaryReportChangedUsersPrefix";
    }
    internal static class RegistryConstants
    {
        internal const string SummaryWorkflowBufferPrefix = "SummaryWorkflowBufferPrefix";
        internal const string SummaryWorkflowDumpDeserializationPath = "SummaryWorkflowDumpDeserializationPath";
    }
    internal static class GraphApiLogonsCollectorConstants
    {
        internal const string TempFileSuffix = ".tmp";
    }
    internal static class ExchangeDataCollectorSettingsConstants
    {
        internal const string ExchangeCollectorModuleId = "4F2B8C1D-3A6E-4D7B-9C5F-0E1A2B3C4D5E";
    }
    internal static class CommonConstants
    {
        internal const string GuidEncodingFormat = "D";
    }
    internal static class UniversalSql
    {
        internal const string DateTimeFmt = "yyyy-MM-dd HH:mm:ss.fff";
    }
    internal static class ToStringFormats
    {
        internal const string DateTimeInvariant = "yyyy-MM-dd HH:mm:ss.fff";
    }
    internal static class MsGraphResourceProperty
    {
        internal const string OdataType = "@odata.type";
    }
}
