// Stands in for the string resources of Ellavan.SQLA.Sit.Global.Resources (the names of the
// configuration-reporting properties and object types the importer writes, and its one message),
// whose .resx was not in the tree. The names are plain in the code; each text is the plain meaning
// of its name.
using System;

namespace Ellavan.SQLA.Sit.Global.Resources
{
    internal static class ConfigurationReportingPropery
    {
        internal const string BackupType = "BackupType";
        internal const string ComputerCount = "ComputerCount";
        internal const string ConfiguredValue = "ConfiguredValue";
        internal const string Containment = "Containment";
        internal const string CredentialIdentity = "CredentialIdentity";
        internal const string DatabaseType = "DatabaseType";
        internal const string DefaultValue = "DefaultValue";
        internal const string ExtensionType = "ExtensionType";
        internal const string Filegroup = "Filegroup";
        internal const string IndexKind = "IndexKind";
        internal const string IndexType = "IndexType";
        internal const string IsAutoShrink = "IsAutoShrink";
        internal const string IsDefault = "IsDefault";
        internal const string IsEncrypted = "IsEncrypted";
        internal const string IsFixedRole = "IsFixedRole";
        internal const string IsLocalRoleMember = "IsLocalRoleMember";
        internal const string IsMemoryOptimized = "IsMemoryOptimized";
        internal const string IsReadOnly = "IsReadOnly";
        internal const string IsSystem = "IsSystem";
        internal const string LargeValueTypesOutOfRow = "LargeValueTypesOutOfRow";
        internal const string LastBackupLocal = "LastBackupLocal";
        internal const string LastBackupUTC = "LastBackupUTC";
        internal const string LogicalProcessorCount = "LogicalProcessorCount";
        internal const string MemoryUtilization = "MemoryUtilization";
        internal const string ObjectId = "ObjectId";
        internal const string ObjectIdType = "ObjectIdType";
        internal const string OptionId = "OptionId";
        internal const string RunValue = "RunValue";
        internal const string SOTypeCode = "SOTypeCode";
        internal const string SOTypeDesc = "SOTypeDesc";
        internal const string SecurityIdentifier = "SecurityIdentifier";
        internal const string ServerMemoryUtilization = "ServerMemoryUtilization";
        internal const string ServerObjectId = "ServerObjectId";
        internal const string Sid = "Sid";
        internal const string Size = "Size";
        internal const string SqlTypeType = "SqlTypeType";
        internal const string State = "State";
        internal const string TargetId = "TargetId";
        internal const string TextInRowLimit = "TextInRowLimit";
        internal const string Type = "Type";
        internal const string Usage = "Usage";
        internal const string UserAccess = "UserAccess";
    }

    internal static class StringIds
    {
        internal const string ConfRepAsymmetricMappedDbUserType = "Asymmetric Mapped Db User";
        internal const string ConfRepBackupTypeCaption = "Backup Type";
        internal const string ConfRepCertificateMappedDbUserType = "Certificate Mapped Db User";
        internal const string ConfRepDbApplicationRoleType = "Db Application Role";
        internal const string ConfRepDbFixedRoleExtensionType = "Db Fixed Role Extension";
        internal const string ConfRepDbRoleType = "Db Role";
        internal const string ConfRepDbServerLevelUserType = "Db Server Level User";
        internal const string ConfRepDbUserDboContainedType = "Db User Dbo Contained";
        internal const string ConfRepDbUserDboType = "Db User Dbo";
        internal const string ConfRepDbWindowsLevelUserType = "Db Windows Level User";
        internal const string ConfRepFunctionColumnType = "Function Column";
        internal const string ConfRepFunctionIndexType = "Function Index";
        internal const string ConfRepLastBackupLocalCaption = "Last Backup Local";
        internal const string ConfRepServerOptionType = "Server Option";
        internal const string ConfRepServerType = "Server";
        internal const string ConfRepTableColumnType = "Table Column";
        internal const string ConfRepTableIndexType = "Table Index";
        internal const string ConfRepViewColumnType = "View Column";
        internal const string ConfRepViewIndexType = "View Index";
    }

    internal static class Strings
    {
        internal const string CONF_REP_USER_PARAMS_COMBINATION_NOT_EXPECT = "Unexpected combination of user type {0} and authentication type {1}.";
    }
}

/// <summary>An enum value as the text the reports show: its name.</summary>
internal static class EnumConvertor
{
    public static string GetString(Enum value)
    {
        return value == null ? null : value.ToString();
    }
}
