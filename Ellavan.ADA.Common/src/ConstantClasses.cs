// Constant classes of Ellavan.ADA.Common that are missing from the tree, written from their callers
// (only the names they use). Values not evident from the callers are hidden in the product; as with the
// string-decoder stand-in, such a constant holds its own name as text.
namespace Ellavan.ADA.Common.DBReporting
{
    public static class ObjectClass
    {
        public const string GroupMember = "GroupMember";
        public const string GroupPolicyContainer = "groupPolicyContainer";
        public const string ControlAccessRight = "controlAccessRight";
    }
    public static class ADConst
    {
        public static class ADObject
        {
            public const string OBJECT_TYPE_CONTAINER = "container";
            public const string OBJECT_TYPE_USER = "user";
            public const string OBJECT_TYPE_GROUP = "group";
        }
        public static class Identifier
        {
            public const string OBJECT_TYPE_TRUST = "trustedDomain";
        }
    }
    public static class wks_constants
    {
        public const string PROPERTY_NAME = "name";
        public const string PROPERTY_SAM_ACCOUNT_NAME = "sAMAccountName";
        public const string PROPERTY_EDITED_OBJECT_GUID = "PROPERTY_EDITED_OBJECT_GUID";
        public const string PROPERTY_PATH = "PROPERTY_PATH";
        public const string PROPERTY_TRUSTEE_SID = "PROPERTY_TRUSTEE_SID";
        public const string PROPERTY_TWO_WAY_TRUST = "PROPERTY_TWO_WAY_TRUST";
        public const string PROPERTY_OBJECTSID = "objectSid";
        public const string PROPERTY_EFFECTIVE_ACCESS = "PROPERTY_EFFECTIVE_ACCESS";
    }
    public static class DbObjectTypes
    {
        public const string Group = "Group";
    }
    public static class GeneralPropertyNames
    {
        public const string Membership = "Membership";
    }
}

namespace Ellavan.ADA.Common
{
    public static class PropertyNames
    {
        public const string ObjectClass = "objectClass";
        public const string Members = "member";
        public const string ObjectType = "ObjectType";
        public const string Name = "name";
    }
    public static class ADAConstants
    {
        public const string AdaData = "AdaData";
        public const string ADCHANGES = "ADCHANGES";
        public const string GPCHANGES = "GPCHANGES";
        public const string E2KCHANGES = "E2KCHANGES";
        public const string SNAPSHOT_FILE_EXTENTION = "SNAPSHOT_FILE_EXTENTION";
        public const string SNAPSHOT_METADATA_FILE_EXTENTION = "SNAPSHOT_METADATA_FILE_EXTENTION";
        public const string LIVECHANGESFILEEXTENTION = "LIVECHANGESFILEEXTENTION";
        public const string CHANGESFILEEXTENTION = "CHANGESFILEEXTENTION";
    }
    public static class EllaVanObjectMappingFile
    {
        public const string ADChangeMapping = "ADChangeMapping";
        public const string ChangeType = "ChangeType";
        public const string IgnoredObjectTypes = "IgnoredObjectTypes";
        public const string Cmdletsettings = "Cmdletsettings";
    }
    public static class CommonConst
    {
        public const string LdapTombstoneDatePattern = "(&(isDeleted=TRUE)(whenChanged>={0})(whenChanged<={1}))";
        public const string LdapGeneralizedTimeFormat = "yyyyMMddHHmmss.0Z";
        public const string LdapIsTombstoneFilter = "(&(isDeleted=TRUE){0})";
        public const string LdapSidTombstoneFilter = "(&(isDeleted=TRUE)(objectSid={0}))";
        public const string LdapGuidTombstoneFilter = "(&(isDeleted=TRUE)(objectGUID={0}))";
        public const string LdapPropertyObjectDN = "lastKnownParent";
        public const string LdapUrlDeSpaceWithCRLF = "\\0ADEL:";
        public const string LdapUrlSpaceWithCRLF = "\\\nDEL:";
        public const string LdapUrlWithCRLF = "\nDEL:";
        public const string LdapUrlDeWithCRLF = "\\0A";
        public const string LdapPropertyObjectDSGuid = "distinguishedName";
        public const string LdapPropertyObjectDsGuid = "distinguishedName";
        public const string LdapPropertyObjectClass = "objectClass";
        public const string LdapPropertyObjectSid = "objectSid";
    }
    public static class AdConstants
    {
        public const string LdapUrlAddress = "LDAP://";
        public const string Slash = "/";
        public const string LdapConfigureNamePattern = "CN=Configuration,{0}";
        public const string LdapSchemaNamePattern = "CN=Schema,CN=Configuration,{0}";
    }
    public static class HttpConstants
    {
        public const string PathFormatter = "{0}/{1}";
    }
    public static class AALConst
    {
        public const string AllowMultiValToLower = "AllowMultiValToLower";
    }
    public static class FileNameConstants
    {
        public const string AdapterSettings = "AdapterSettings";
    }
    public static class LdapPropertyNames
    {
        public const string GroupMembershipSAMAccountName = "GroupMembershipSAMAccountName";
    }
    public static class NativeADAttributeName
    {
        public const string User = "user";
        public const string ACCOUNT_TYPE = "ACCOUNT_TYPE";
    }
    public static class WellKnownStrings
    {
        public const string DSADeleted = "DSADeleted";
        public const string GpoObjectType = "GpoObjectType";
    }
}

namespace Ellavan.ADA.Common.Exchange2010
{
    public static class Consts
    {
        public static class Files
        {
            public const string ActionPropValProps = "ActionPropValProps";
            public const string InvisibleCmdlets = "InvisibleCmdlets";
            public const string ActionPropNamesProps = "ActionPropNamesProps";
            public const string ActionHistory = "ActionHistory";
            public const string AdvancedProperties = "AdvancedProperties";
        }
        public static class MsgTemplates
        {
            public const string cmdletMapInitFailed = "cmdletMapInitFailed";
            public const string invisibleCmdletsLoadFailed = "invisibleCmdletsLoadFailed";
            public const string cmdletPropMapInitFailed = "cmdletPropMapInitFailed";
            public const string chactionInitFailed = "chactionInitFailed";
            public const string addedDetailsInitFailed = "addedDetailsInitFailed";
        }
    }
    public static class ExchangePath
    {
        public const string DomainPlaceholder = "DomainPlaceholder";
        public const string DomainGroup = "DomainGroup";
        public const string ExchangeFolderPlaceholder = "ExchangeFolderPlaceholder";
        public const string MailboxDatabasePlaceholder = "MailboxDatabasePlaceholder";
        public const string MailboxDatabaseGroup = "MailboxDatabaseGroup";
    }
    public static class AALCmdletsPrefixes
    {
        public const string Add = "Add";
        public const string Get = "Get";
    }
    public static class AD
    {
        public const string GroupType = "GroupType";
    }
    public static class ADCmdletRegister
    {
        public static readonly string[] CmdletsForADWhoUpdate = new string[0];
        public static readonly string[] CmdletsForOmitInECR = new string[0];
    }
    public static class Nonliterals
    {
        public const string GroupType = "GroupType";
    }
    public static class O_A
    {
        public const string GroupType = "groupType";
    }
    public static class O_O
    {
        public const string Group = "group";
    }
    public static class ObjectModifiedService_51
    {
        public const string kCmdPrefixRemove = "kCmdPrefixRemove";
        public const string kCmdPrefixSet = "kCmdPrefixSet";
    }
    public static class Timestamp
    {
        public const string PatternUTC = "PatternUTC";
    }
}

namespace Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations
{
    public static class AudEventStatus
    {
        public const string GroupType_DistributionDomainLocalGroup = "GroupType_DistributionDomainLocalGroup";
        public const string GroupType_DistributionGlobalGroup = "GroupType_DistributionGlobalGroup";
        public const string GroupType_DistributionUniversalGroup = "GroupType_DistributionUniversalGroup";
        public const string GroupType_SecurityBuiltInLocalGroup = "GroupType_SecurityBuiltInLocalGroup";
        public const string GroupType_SecurityBuiltInGlobalGroup = "GroupType_SecurityBuiltInGlobalGroup";
        public const string GroupType_SecurityDomainLocalGroup = "GroupType_SecurityDomainLocalGroup";
        public const string GroupType_SecurityGlobalGroup = "GroupType_SecurityGlobalGroup";
        public const string GroupType_SecurityUniversalGroup = "GroupType_SecurityUniversalGroup";
    }
    public static class ContainerNames
    {
        public const string ConfigurationContainer = "CN=Configuration,";
        public const string SchemaContainer = "CN=Schema,CN=Configuration,";
    }
}

namespace Ellavan.ADA.Common.MembershipTracking
{
    public static class LegacyMembershipConstants
    {
        public const string Success = "Success";
        public const string Blank = "";
        public const string Who = "Who";
        public const string BackSlash = "\\";
    }
    public static class DataFieldNames
    {
        public const string ObjectClass = "objectClass";
        public const string Sid = "objectSid";
        public const string ObjectCommonName = "cn";
    }
}

namespace Ellavan.ADA.Common.Configurations
{
    public static class GlobalConstants
    {
        public const string AD_NC_CONFIGURATION = "configurationNamingContext";
        public const string AD_LDAP_FLAG = "LDAP://";
        public const string AD_RDN_IDENTIFIER = "CN=";
        public const string AD_RDN_SEPARATOR = ",";
    }
    public static class ExchangeInfo
    {
        public const string EXCHANGEVERSION_2010RTM = "EXCHANGEVERSION_2010RTM";
        public const string EXCHANGEVERSION_2013 = "EXCHANGEVERSION_2013";
        public const string EXCHANGEVERSION_2010SP1 = "EXCHANGEVERSION_2010SP1";
    }
}

namespace Ellavan.ADA.Common.AAL
{
    public static class CAuditFileConst
    {
        public const string FILE_EXT_Xml = ".xml";
        public const string FILE_EXT_Evtx = ".evtx";
    }
}

public static class SystemObjectSids
{
    public const string SidHistory = "SidHistory";
    public const string SidHistoryLegacy = "SidHistoryLegacy";
}
public static class ADAttributeKeyName
{
    public const string ObjCategory = "ObjCategory";
    public const string Sid = "Sid";
}
public static class GlobalRegistry
{
    public const string NetwConstGrp = "NetwConstGrp";
}

namespace Ellavan.ADA.Common.EventAnalysis
{
    public static class AUDIT_CONST
    {
        public const string strLDAP_DC = "strLDAP_DC";
        public const string strOBJ_PATH_SID = "strOBJ_PATH_SID";
        public const string DCAUDIT_MEMBERSHIP_LOCAL = "DCAUDIT_MEMBERSHIP_LOCAL";
        public const string DCAUDIT_MEMBERSHIP_UNIVERSAL = "DCAUDIT_MEMBERSHIP_UNIVERSAL";
        public const string DCAUDIT_MEMBERSHIP_GLOBAL_SECURITY_DISABLE = "DCAUDIT_MEMBERSHIP_GLOBAL_SECURITY_DISABLE";
        public const string DCAUDIT_MEMBERSHIP_LOCAL_SECURITY_DISABLE = "DCAUDIT_MEMBERSHIP_LOCAL_SECURITY_DISABLE";
        public const string DCAUDIT_MEMBERSHIP_UNIVERSAL_SECURITY_DISABLE = "DCAUDIT_MEMBERSHIP_UNIVERSAL_SECURITY_DISABLE";
        public const string DCAUDIT_MEMBERSHIP_GLOBAL = "DCAUDIT_MEMBERSHIP_GLOBAL";
        public const string DCAUDIT_MEMBERSHIP = "DCAUDIT_MEMBERSHIP";
    }
}

namespace Ellavan.ADA.Common.EllavanLists
{
    public static class ADReporterSettingsNames
    {
        public const string InstalledImage = "InstalledImage";
    }
}

namespace Ellavan.ADA.Common.Repository
{
    public static class CollectionDataConstants
    {
        public const string MDB_FILE_EXTENTION = "MDB_FILE_EXTENTION";
        public const string XXX_FILE_EXTENTION = "XXX_FILE_EXTENTION";
    }
}

namespace Ellavan.ADA.Common.EventFileEngine
{
    public static class EllaVanConstants
    {
        public const string EVTXExtension = ".evtx";
    }
}

namespace Ellavan.ADA.Common.EventCollector
{
    public static class EventCollectionStatisticDataSet
    {
        public const string DataFileName = "DataFileName";
        public const string BackupDataFileName = "BackupDataFileName";
    }
    public static class RootEventCollectionStatisticDataSet
    {
        public const string DataFileName = "RootDataFileName";
        public const string BackupDataFileName = "RootBackupDataFileName";
    }
}

namespace Ellavan.ADA.Common.Snapshot
{
    public static class PredefinedSnapshotPropertyNames
    {
        public const string IDOBJECTTYPE = "IDOBJECTTYPE";
        public const string SID = "SID";
        public const string OBJECTSID = "objectSid";
    }
    public static class TrackerName
    {
        public const string GroupPolicy = "GroupPolicy";
    }
}

namespace Ellavan.ADA.Common.Registry
{
    public static class SqlHelper
    {
        public const string DatabaseConnectionDescription = "DatabaseConnectionDescription";
        public const string CommandTimeoutSettingName1 = "CommandTimeoutSettingName1";
        public const string CommandTimeoutSettingName2 = "CommandTimeoutSettingName2";
    }
}

