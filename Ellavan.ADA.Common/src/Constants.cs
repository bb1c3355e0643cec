// Ellavan.ADA.Common.Constants, written from its callers (the converters, settings, audit and logon classes):
// the names they use. Directory property and object class names are their LDAP names; the others are hidden
// in the product and, as with the string-decoder stand-in, hold their own name as text.
// "using global::Constants;" (ActiveDirectoryEventView, AuditCoreActiveDirectoryChangeView) needs the global
// namespace to exist; nothing is taken from it.
namespace Constants
{
}

namespace Ellavan.ADA.Common
{
    public static class Constants
    {
        public const string Delimiter = ";";
        public const string CompressExtension = "CompressExtension";
        public const string SynchronizationContextName = "SynchronizationContextName";
        public const string ChangeTimeKey = "ChangeTime";
        public const string StateSnapshotTimeKey = "StateSnapshotTime";
        public const string ObjectMembershipIdKey = "ObjectMembershipId";
        public const string AuditSystemGuidKey = "AuditSystemGuid";
        public const string ManagedObjectGuidKey = "ManagedObjectGuid";
        public const string ManagedObjectDisplayNameKey = "ManagedObjectDisplayName";
        public const string AuditItemTypeKey = "AuditItemType";
        public const string AuditItemValueKey = "AuditItemValue";
        public const string RootKeysManagerKey = "RootKeysManagerKey";
        public const string PROVIDER_SETTINGS_AD_NAME = "PROVIDER_SETTINGS_AD_NAME";
        public const string PROVIDER_SETTINGS_USE_DCE_PARAMETER = "PROVIDER_SETTINGS_USE_DCE_PARAMETER";
        public const string PARAM_YES = "PARAM_YES";
        public const string IGNORE_SCHEMA_SETTING_NAME = "IGNORE_SCHEMA_SETTING_NAME";
        /// <summary>The RootDSE property naming the partition (AD_Audit_Functions).</summary>
        public const string AUDIT_CONFIG_ROOT_AD_CLASS = "defaultNamingContext";
        public const string TO_DO_REMOVE_NO_VISION_EXCEPTION = "TO_DO_REMOVE_NO_VISION_EXCEPTION";

        public static class ModuleSettingsGuids
        {
            // The module's audited-system ids (006's, 015's and 017's settings): callers pass the
            // audited system as the scope of its module settings.
            public const string AdScopeId = "8C63E732-B569-4357-91A6-3F29BB5E35D2";
            public const string ExchangeScopeId = "FD9992AF-65F1-4A23-85FF-B5916C250A23";
            public const string GroupPolicyChangesScopeId = "E1713E21-6A4F-4ef5-B01F-28C7F4FBB40C";
        }

        public static class UserSecurityFieldName
        {
            public const string NTSecurityDescriptorWrite = "NTSecurityDescriptorWrite";
        }

        public static class BoolProperty
        {
            public const string True = "True";
            public const string False = "False";
        }
        public static class UserAttributes
        {
            public const string AdmCntMembershipCn = "AdmCntMembershipCn";
            public const string PasswordCannotChanged = "PasswordCannotChanged";
            public const string distinguishedName = "distinguishedName";
            public const string guid = "guid";
            public const string lastLogon = "lastLogon";
            public const string lockoutTime = "lockoutTime";
            public const string manager = "manager";
            public const string managerdn = "managerdn";
            public const string managerguid = "managerguid";
            public const string ntSecurityDescriptor = "ntSecurityDescriptor";
            public const string ntSecurityDescriptorSddl = "ntSecurityDescriptorSddl";
            public const string pwdLastSet = "pwdLastSet";
            public const string userAccountControl = "userAccountControl";
        }

        public static class OrganizationalUnitAttributes
        {
            public const string DistinguishedName = "distinguishedName";
        }

        /// <summary>Directory object classes (LDAP display names).</summary>
        public static class AdObjectType
        {
            public const string User = "user";
            public const string OrganizationalUnit = "organizationalUnit";
        }

        // Hidden ids and names 026 (LicenseHandler, ShortTermNewNamesMigration) reads: their values are
        // not in the tree; each holds its own name as text, so parsing one as a Guid fails at run time
        // and the caller's error path runs.
        public const string MspWorkflowCreadentialsId = "MspWorkflowCreadentialsId";
        public const string ExchangeOnlineCredentialsId = "ExchangeOnlineCredentialsId";
        public const string RealTimeSATGuid1 = "RealTimeSATGuid1";
        public const string RealTimeSATGuid2 = "RealTimeSATGuid2";
        public const string RealTimeSATGuid4_IIS = "RealTimeSATGuid4_IIS";
        public const string RecentFilesDirectory = "RecentFilesDirectory";
        // Used by the group policy collector (017): GPO backup folders are named by the policy GUID in braces.
        public const string GroupPolicyObjectMask = "{*}";
        public const string GuidFormat = "B";
        public const string XmlSerializableString = "D";
        public const string BeginMessage = "Begin: ";
        public const string EndMessage = "End: ";
        public const string cltPolicyId = "PolicyId";
        public const string cltPolicyName = "PolicyName";
    }
}

namespace Ellavan.ADA.Common.Packages
{
    public static class Constants
    {
        public const string ObjectTypeKey = "ObjectType";
        public const string ObjectPathKey = "ObjectPath";
        public const string ADChangeTypeKey = "ADChangeType";
        public const string SourceProductIdKey = "SourceProductId";
        public const string DuplicateIdKey = "DuplicateId";
    }
}
