/*
 * String constants holding the LDAP spelling of attribute and object class names, so callers share
 * one spelling instead of repeating literals. The values are const, so each compiled caller gets
 * its own copy of the text: changing a value means rebuilding every assembly that uses it. A few
 * constants name object classes rather than attributes, and two constants hold the same text.
 */
namespace Ellavan.ADA.Common
{
    public static class PropertyManager
    {
        public const string Name = "name";
        public const string SAMAccountName = "sAMAccountName";
        public const string SAMAccountType = "sAMAccountType";
        public const string CanonicalName = "canonicalName";
        public const string CanonicalNameOriginal = "canonicalNameOriginal";
        public const string DisplayName = "displayName";
        public const string CN = "cn";
        public const string GroupPolicyLink = "gpLink";
        public const string SecurityDescriptor = "ntSecurityDescriptor";
        public const string VersionNumber = "versionNumber";
        public const string ObjectGuid = "objectGuid";
        public const string ObjectClass = "objectClass";
        public const string ObjectCategory = "objectCategory";
        public const string ObjectSid = "objectSid";
        public const string ParentGuid = "parentGuid";
        public const string WhenChanged = "whenChanged";
        public const string GroupType = "groupType";
        public const string Member = "member";
        /// <summary>
        /// memberOf is the back link of member, so group membership is changed by writing member on
        /// the group.
        /// </summary>
        public const string MemberOf = "memberOf";
        public const string LastKnownParent = "lastKnownParent";
        public const string DistinguishedName = "distinguishedName";
        public const string SidHistory = "sIDHistory";
        /// <summary>
        /// lastLogon is kept separately on each domain controller and is not replicated, so each
        /// controller can hold a different value.
        /// </summary>
        public const string LastLogon = "lastLogon";
        public const string ServicePrincipalName = "servicePrincipalName";
        public const string AppliesTo = "appliesTo";
        public const string IsSingleValued = "isSingleValued";
        public const string IsDeleted = "isDeleted";
        public const string WhenCreated = "whenCreated";
        public const string ProxyAddresses = "proxyAddresses";
        /// <summary>
        /// Holds the same text as MsExchMailboxGuid below, so the two cannot both be case labels in
        /// one switch statement.
        /// </summary>
        public const string ExchMailboxGuid = "msExchMailboxGuid";
        public const string ExchMailboxSecurityDescriptor = "msExchMailboxSecurityDescriptor";
        public const string ExchSubmitRelaySD = "msExchSubmitRelaySD";
        public const string HomeMDB = "homeMDB";
        /// <summary>
        /// SchemaAttribute, SchemaClass and SchemaSub are objectClass values of schema entries, not
        /// attribute names, so they are matched against objectClass.
        /// </summary>
        public const string SchemaAttribute = "attributeSchema";
        public const string SchemaClass = "classSchema";
        public const string SchemaSub = "subSchema";
        public const string MsExchMailboxGuid = "msExchMailboxGuid";
        public const string MsExchUserAccountControl = "msExchUserAccountControl";
        public const string ModifyTimeStamp = "modifyTimeStamp";
        public const string UserAccountControl = "userAccountControl";
        /// <summary>
        /// directReports is the back link of manager, so the directory fills it from users' manager
        /// values.
        /// </summary>
        public const string DirectReports = "directReports";
        public const string Manager = "manager";
        public const string ManagerGuid = "managerGuid";
        public const string nCName = "nCName";
        public const string TrustParent = "trustParent";
        public const string MailboxCreated = "mailboxCreated";
        public const string MailboxRemoved = "mailboxRemoved";
        /// <summary>
        /// Unlike the others this starts with a capital letter; LDAP matches attribute names
        /// without regard to case, but an ordinal string comparison does not.
        /// </summary>
        public const string InstanceType = "InstanceType";
        public const string MemberExtended = "memberExtended";
        public const string RightsGuid = "rightsGuid";
        public const string ValidAccesses = "validAccesses";
        public const string PrimaryGroupId = "primaryGroupId";
        public const string HasMasterNCs = "hasMasterNCs";
        public const string MsDSHasFullReplicaNCs = "msDS-hasFullReplicaNCs";
        public const string MsDSHasInstantiatedNCs = "msDS-HasInstantiatedNCs";
        public const string DnsHostName = "dnsHostName";
        public const string IsRoDC = "msDS-isRODC";
        public const string WmiFilterName = "msWMI-Name";
        /// <summary>
        /// The constant's name differs from its text: the attribute itself is called flags.
        /// </summary>
        public const string StatusFlags = "flags";
        public const string WmiFilter = "gPCWQLFilter";
        public const string LockoutTime = "lockoutTime";
    }
}
