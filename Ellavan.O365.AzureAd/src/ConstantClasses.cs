// Lost from the tree (hidden resource and constant classes); written from their callers in this
// part. Values that are names of Microsoft Graph or Management API data are those names; values
// that are hidden product strings are not recreated: each key stands as text (the decoder
// stand-in's rule, StringDecoder.Standin.cs). Ids that no file holds are fixed ids of their own.
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd
{
    internal static class Constants
    {
        internal const string ChangeNoAdrOperationName = "ChangeNoAdrOperationName";
        internal const string ChangedEventsTypeClass = "ChangedEventsTypeClass";
        internal const string DefaultAzureOmitPropertiesListName = "DefaultAzureOmitPropertiesListName";
        internal const string DefaultAzureOmitUsersListName = "DefaultAzureOmitUsersListName";
        internal const string DefaultAzureOmitUsersPropertiesListName = "DefaultAzureOmitUsersPropertiesListName";
        internal const string DefaultExchangeAliasesWarningString = "DefaultExchangeAliasesWarningString";
        internal const string DefaultExchangeLiteralListName = "DefaultExchangeLiteralListName";
        internal const string DefaultMailFolderFilter = "DefaultMailFolderFilter";
        internal const string ExceptionInitOmitPropertiesContainer = "ExceptionInitOmitPropertiesContainer";
        internal const string ExceptionInitOmitUsersContainer = "ExceptionInitOmitUsersContainer";
        internal const string ExceptionInitOmitUsersPropertiesContainer = "ExceptionInitOmitUsersPropertiesContainer";
        internal const string LogFileName = "LogFileName";
        internal const string TemporaryLogFileName = "TemporaryLogFileName";
        internal const string MAC = "MAC";
        internal const string Workstation = "Workstation";
        internal const string OriginatingServer = "OriginatingServer";
        internal const string O365_AttributeId = "O365_AttributeId";
        internal const string O365_AttributeName = "O365_AttributeName";
        internal const string O365_AttributeOriginatingServer = "O365_AttributeOriginatingServer";
        internal const string ObjectType_Initiator = "ObjectType_Initiator";
        internal const string ObjectType_NetworkInfo = "ObjectType_NetworkInfo";

        internal static class AttributeUtils
        {
            /// <summary>The name of the support attribute kept beside an attribute.</summary>
            internal static string BuildSupportAttributeName(string attributeName)
            {
                return attributeName + "_Support";
            }
        }

        internal static class Collector
        {
            internal const string TeamsMembershipPathExtension = "TeamsMembershipPathExtension";
            internal const string TeamsSnapshotPathExtension = "TeamsSnapshotPathExtension";
        }

        internal static class CollectorInstanceId
        {
            /// <summary>The Exchange Online (NOMBA) collector's instance; a fixed id of its own.</summary>
            internal const string NOMBA = "6D3A9B1E-2C4F-4E8A-B7D5-3F1C9E2A4B60";
        }
    }

    internal static class AzureAdPsCmdletAuditing
    {
        /// <summary>The attribute and node names of a change node.</summary>
        internal static class Constants
        {
            internal const string ActionType = "ActionType";
            internal const string AuditItemInstanceId = "AuditItemInstanceId";
            internal const string AuditItemSource = "AuditItemSource";
            internal const string AuditItemType = "AuditItemType";
            internal const string AuditItemValue = "AuditItemValue";
            internal const string AuditItemWho = "AuditItemWho";
            internal const string AuditItemWorkstation = "AuditItemWorkstation";
            internal const string ChangeDate = "ChangeDate";
            internal const string CurrentValue = "CurrentValue";
            internal const string DateTimeLocal = "DateTimeLocal";
            internal const string Detail = "Detail";
            internal const string DuplicateId = "DuplicateId";
            internal const string EventEntityType = "EventEntityType";
            internal const string ObjectPath = "ObjectPath";
            internal const string ObjectType = "ObjectType";
            internal const string PreviousValue = "PreviousValue";
            internal const string PropertyName = "PropertyName";
            internal const string PropertyNameInternal = "PropertyNameInternal";
            internal const string Value = "Value";
            internal const string Version = "Version";
        }
    }

    /// <summary>Column names of the state-in-time tables that DirectoryRoleEntityStorage fills.</summary>
    internal static class DbStrings
    {
        internal static class Entity
        {
            internal static class DirectoryRole
            {
                internal const string ROLE_ID = "ROLE_ID";
                internal const string DISPLAY_NAME = "DISPLAY_NAME";
                internal const string DESCRIPTION = "DESCRIPTION";
            }

            internal static class Principal
            {
                internal const string MEMBER_ID = "MEMBER_ID";
            }
        }

        internal static class Item
        {
            internal const string ITEM_ID = "ITEM_ID";
        }

        internal static class Session
        {
            internal const string SESSION_ID = "SESSION_ID";
        }
    }

    /// <summary>The Management API event kinds and operation names that the change creator matches.</summary>
    internal static class MaapiEvent
    {
        internal static class EventType
        {
            internal const O365EventType UserLogon = O365EventType.AzureAccountLogon;
        }

        internal static class Operation
        {
            internal const string GroupAddMember = "Add member to group";
            internal const string GroupRemoveMember = "Remove member from group";
            internal const string UpdateUserManager = "UpdateUserManager";
            internal const string RemoveUserManager = "RemoveUserManager";
        }
    }

    internal static class MaapiAzureAdEventType
    {
        internal const O365EventType UserLogon = O365EventType.AzureAccountLogon;
    }

    internal static class AzureAdValueType
    {
        internal const SchemaPropertyType Boolean = SchemaPropertyType.Boolean;
    }

    /// <summary>The Microsoft Graph request parts of the membership collection.</summary>
    internal static class GraphRequestParts
    {
        internal static class GroupMembershipUriWithId
        {
            internal static string Format(object groupId)
            {
                return "/groups/" + groupId + "/members";
            }
        }
    }

    internal static class MemberCollection
    {
        internal const string RelativePathSegment = "members";
    }

    internal static class OwnerCollection
    {
        internal const string RelativePathSegment = "owners";
    }

    /// <summary>Settings of the pocket repository; the value is hidden, its key stands as text.</summary>
    internal sealed class PocketRepositorySettings
    {
        internal static readonly PocketRepositorySettings Default = new PocketRepositorySettings();

        internal string FileExtension
        {
            get { return ".FileExtension"; }
        }
    }

    /// <summary>The snapshot's maps; each is stored under its member's name.</summary>
    internal enum MapNameEnum
    {
        IdNameMap,
        UpnMap,
        GroupMailMap,
        AppIdIdMap
    }
}
