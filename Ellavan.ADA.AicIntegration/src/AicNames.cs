// Names of Ellavan.ADA.AicIntegration that are missing from the tree, written from their callers in
// this part (only the names they use). Directory property and class names are the lower-case LDAP
// names that the snapshot keys use (AicPrimaryGroupProvider reads "objectclass" and "name"); the AIC
// database's stored procedures and columns are not in the tree: GetHosts and DeleteHost take the
// names 067's AicOperator calls, the rest are inferred. Other hidden values hold their own name as text.
namespace Ellavan.ADA.AicIntegration
{
    internal static class Constants
    {
        public const string Foreignsecurityprincipal = "foreignsecurityprincipal";
        public const string User = "user";
        public const string Computer = "computer";
        public const string Iswellknown = "iswellknown";
        public const string Objectsid = "objectsid";
        public const string Objectguid = "objectguid";
        public const string Objectclass = "objectclass";
        public const string Distinguishedname = "distinguishedname";
        public const string Cn = "cn";
        public const string Samaccounttype = "samaccounttype";
        public const string Memberextended = "memberextended";
        public const string Grouptype = "grouptype";
        public const string Useraccountcontrol = "useraccountcontrol";
        public const string Fsmodistinguishedname = "fsmodistinguishedname";
        public const string Tab = "\t";
        public const string BackSlash = "\\";

        // Columns of the hosts list (AicGroupMembershipSqlDataWriter.CreateHostData).
        public const string HostName = "HostName";
        public const string LastScanTime = "LastScanTime";
        public const string ScanType = "ScanType";
    }

    /// <summary>File and folder names of the AIC snapshot repository (AicSnapshotRepositoryManager).</summary>
    internal static class Settings
    {
        public const string PrefixedFileExtension = "aic";
        public const string SnapshotsFolder = "AicSnapshots";
        public const string defaultSnapshotStatusSettingsFile = "AicSnapshotStatus.xml";
    }

    internal static class AicIntegrationConstants
    {
        public const string XmlConnnectionSettingsFile = "AicConnectionSettings.xml";
        public const string XmlSettingsFile = "AicIntegrationSettings.xml";
    }

    internal static class consts
    {
        public const string AicSettingsFileDirName = "AicIntegration";
    }

    /// <summary>Attribute names on the configuration server's nodes (AicSettingsReader).</summary>
    internal static class LegacyConfigEntryNames
    {
        public const string AicIntegrationEnabled = "AicIntegrationEnabled";
        public const string DBName = "DBName";
    }

    internal static class Data
    {
        /// <summary>The Active Directory system type id, as AicSettingsReader.SystemTypeId.</summary>
        public static readonly System.Guid ConfigServerAgentId = new System.Guid("a071af15-a826-44b6-bf31-fb14ec05b67e");
        public const string ObjectClass_Group = "group";
        public const string GroupType = "groupType";
    }

    internal static class TimeDiagnostics
    {
        public const string ReadMembership = "ReadMembership";
        public const string UploadMembership = "UploadMembership";
    }

    internal static class AicAccountStatusProvider
    {
        public const string Enabled = "Enabled";
    }
}

namespace Ellavan.ADA.AicIntegration.Queries
{
    /// <summary>Stored procedures of the AIC database (AicGroupMembershipSqlDataWriter).</summary>
    internal static class Queries
    {
        public const string sqlGetHosts = "saEllavanGetHosts";
        public const string sqlDeleteHostFromDatabase = "saEllavanDeleteHost";
        public const string sqlLoadDataToDatabase = "saEllavanLoadGroupMembership";
    }
}

namespace Ellavan.ADA.AicUploader
{
    internal static class Constants
    {
        /// <summary>The uploader service's data-source id for its logs folder; the original value is not in the tree.</summary>
        public const string CorrectiveIntegrationUploaderServiceName = "3f0c7a52-6d1e-4b8a-9c2f-5e7d1a0b4c63";
    }
}

// Namespaces this part's files import and nothing in the tree declares; nothing is taken from them.
namespace Ellavan.Auditing.Services.Utilities { }
namespace Ellavan.Auditing.Services.Common { }
namespace Ellavan.AuditCoreHelpers.ReportAudit { }
namespace Ellavan.AuditCoreHelpers.Logger { }
namespace Ellavan.AuditCoreHelpers.DataAccess { }
namespace Ellavan.AuditCore.ObjectStores.Snapshot { }
namespace Ellavan.AuditCore.ObjectStores.Repository { }
namespace Ellavan.ADA.Auditing.Services { }
