/*
 * Maps each UserLDAPNames member to the LDAP attribute, object class or schema name string used in
 * queries. The mapping lives in a public static dictionary that the static constructor fills once,
 * before the class is first used. Callers read LDAPName[member], and a member with no entry throws
 * KeyNotFoundException. The field is public and not read-only, so any caller can replace or edit
 * the one shared dictionary for the whole process.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations
    {
    /// <summary>
    /// This class holds LDAP string names for queries to schema.
    /// </summary>
    [Obsolete("Use Ellavan.ADA.ActiveDirectoryLibrary.ActiveDirectoryAttributes.AttributeNames instead")]
    public static class LDAPNames
        {
        /// <summary>
        /// Dictionary containg LDAP property-to-string mapping
        /// </summary>
        public static Dictionary<UserLDAPNames, string> LDAPName;

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so adding a second entry for an existing member
        /// makes the type initializer fail, and every later use of the class then throws
        /// TypeInitializationException.
        /// </summary>
        static LDAPNames()
            {
            //first initialize the dictionary and then assign names
            LDAPName = new Dictionary<UserLDAPNames, string>();
            // The values mix attribute names (objectSid, member), object class names (user, group,
            // computer, inetOrgPerson) and schema fragments (Attribute, Class, Sub); casing
            // differs between entries, as in parentguid versus objectGUID, and each string is
            // stored exactly as written.
            LDAPName.Add(UserLDAPNames.CanonicalName, "canonicalName");
            LDAPName.Add(UserLDAPNames.ObjectClass, "objectClass");
            LDAPName.Add(UserLDAPNames.ObjectSid, "objectSid");
            LDAPName.Add(UserLDAPNames.ParentGuid, "parentguid");
            LDAPName.Add(UserLDAPNames.ObjectGuid, "objectGUID");
            LDAPName.Add(UserLDAPNames.GroupType, "groupType");
            LDAPName.Add(UserLDAPNames.Group, "group");
            LDAPName.Add(UserLDAPNames.WhenChanged, "whenChanged");
            LDAPName.Add(UserLDAPNames.Computer, "computer");
            LDAPName.Add(UserLDAPNames.User, "user");
            LDAPName.Add(UserLDAPNames.SecurityDescriptor, "ntSecurityDescriptor");
            LDAPName.Add(UserLDAPNames.Members, "member");
            LDAPName.Add(UserLDAPNames.Name, "name");
            LDAPName.Add(UserLDAPNames.LastKnownParent, "lastKnownParent");
            LDAPName.Add(UserLDAPNames.Path, "aDsPath");
            LDAPName.Add(UserLDAPNames.DistinguishedName, "distinguishedName");
            LDAPName.Add(UserLDAPNames.SidHistory, "sidHistory");
            LDAPName.Add(UserLDAPNames.LastLogon, "lastLogon");
            LDAPName.Add(UserLDAPNames.ServicePrincipalName, "servicePrincipalName");
            LDAPName.Add(UserLDAPNames.AppliesTo, "appliesTo");
            LDAPName.Add(UserLDAPNames.IsSingleValued, "isSingleValued");
            LDAPName.Add(UserLDAPNames.IsDeleted, "isDeleted");
            LDAPName.Add(UserLDAPNames.WhenCreated, "whenCreated");
            LDAPName.Add(UserLDAPNames.InetOrgPerson, "inetOrgPerson");
            LDAPName.Add(UserLDAPNames.ProxyAddresses, "proxyAddresses");
            LDAPName.Add(UserLDAPNames.msExchMailboxGuid, "msExchMailboxGuid");
            LDAPName.Add(UserLDAPNames.msExchMailboxSecurityDescriptor, "msExchMailboxSecurityDescriptor");
            LDAPName.Add(UserLDAPNames.msExchSubmitRelaySD, "msExchSubmitRelaySD");
            LDAPName.Add(UserLDAPNames.msExchUserAccountControl, "msExchUserAccountControl");
            LDAPName.Add(UserLDAPNames.HomeMDB, "homeMDB");
            LDAPName.Add(UserLDAPNames.SchemaAttribute, "Attribute");
            LDAPName.Add(UserLDAPNames.SchemaClass, "Class");
            LDAPName.Add(UserLDAPNames.SchemaSub, "Sub");
            }
        }
    }
