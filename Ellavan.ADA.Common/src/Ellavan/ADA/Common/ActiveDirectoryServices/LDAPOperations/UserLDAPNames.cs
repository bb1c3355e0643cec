/*
 * Names for LDAP attributes and object classes; most members have a like-named string constant in
 * PropertyManager holding the LDAP spelling. Values follow the default 0-based order, so inserting
 * a member renumbers every member after it.
 */
namespace Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations
{
    public enum UserLDAPNames
    {
        AppliesTo,
        CanonicalName,
        Computer,
        DistinguishedName,
        GroupType,
        Group,
        InetOrgPerson,
        IsSingleValued,
        IsDeleted,
        LastKnownParent,
        Members,
        Name,
        ObjectClass,
        ObjectSid,
        ObjectGuid,
        ParentGuid,
        Path,
        ProxyAddresses,
        SecurityDescriptor,
        ServicePrincipalName,
        SidHistory,
        WhenChanged,
        WhenCreated,
        User,
        LastLogon,
        SchemaAttribute,
        SchemaClass,
        SchemaSub,
        HomeMDB,
        msExchSubmitRelaySD,
        msExchMailboxGuid,
        msExchMailboxSecurityDescriptor,
        msExchUserAccountControl
    }
}
