/*
 * Holds a fixed table of well-known security identifier aliases as public static fields and
 * exposes them by alias lookup or as a read-only list. The static constructor runs once, before
 * the class is first used, creating every alias and then adding every public field to a private
 * collection in declaration order. Fixed SIDs are parsed from their full string. Domain-relative
 * entries carry only the shared prefix S-1-5-21 and an explicit relative identifier, and have a
 * null Sid. Lookup goes through the collection's string indexer, while enumeration copies the
 * entries into a new list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Principal;

namespace Ellavan.Common.ActiveDirectory.Security
{
    public static class SecurityIdentifierAliasManager
    {
        /// <summary>
        /// These fields are readonly and are assigned only in the static constructor, so none of
        /// them is null once the class has been touched.
        /// </summary>
        public static readonly SecurityIdentifierAlias AnonymousLogon;
        public static readonly SecurityIdentifierAlias AccountOperators;
        public static readonly SecurityIdentifierAlias AuthenticatedUsers;
        public static readonly SecurityIdentifierAlias BuiltInAdministrators;
        public static readonly SecurityIdentifierAlias BuiltInGuests;
        public static readonly SecurityIdentifierAlias BackupOperators;
        public static readonly SecurityIdentifierAlias BuiltInUsers;
        public static readonly SecurityIdentifierAlias CertificatePublishers;
        public static readonly SecurityIdentifierAlias CertificationAuthoritiesDcom;
        public static readonly SecurityIdentifierAlias CreatorGroup;
        public static readonly SecurityIdentifierAlias CreatorOwner;
        public static readonly SecurityIdentifierAlias DomainAdministrators;
        public static readonly SecurityIdentifierAlias DomainComputers;
        public static readonly SecurityIdentifierAlias DomainControllers;
        public static readonly SecurityIdentifierAlias DomainGuests;
        public static readonly SecurityIdentifierAlias DomainUsers;
        public static readonly SecurityIdentifierAlias EnterpriseAdministrators;
        public static readonly SecurityIdentifierAlias EnterpriseDomainControllers;
        public static readonly SecurityIdentifierAlias HighIntegrityLevel;
        public static readonly SecurityIdentifierAlias InteractivelyLoggedOnUser;
        public static readonly SecurityIdentifierAlias LocalAdministrator;
        public static readonly SecurityIdentifierAlias LocalGuest;
        public static readonly SecurityIdentifierAlias LocalServiceAccount;
        public static readonly SecurityIdentifierAlias LowIntegrityLevel;
        public static readonly SecurityIdentifierAlias MediumIntegrityLevel;
        public static readonly SecurityIdentifierAlias PerformanceMonitorUsers;
        public static readonly SecurityIdentifierAlias NetworkConfigurationOperators;
        public static readonly SecurityIdentifierAlias NetworkServiceAccount;
        public static readonly SecurityIdentifierAlias NetworkLogonUser;
        public static readonly SecurityIdentifierAlias GroupPolicyAdministrators;
        public static readonly SecurityIdentifierAlias PrinterOperators;
        public static readonly SecurityIdentifierAlias PrincipalSelf;
        public static readonly SecurityIdentifierAlias PowerUsers;
        public static readonly SecurityIdentifierAlias RestrictedCode;
        public static readonly SecurityIdentifierAlias TerminalServerUsers;
        public static readonly SecurityIdentifierAlias Replicator;
        public static readonly SecurityIdentifierAlias EnterpriseReadOnlyDomainControllers;
        public static readonly SecurityIdentifierAlias RasServersGroup;
        public static readonly SecurityIdentifierAlias PreW2kCompatibleAccess;
        public static readonly SecurityIdentifierAlias SchemaAdministrators;
        public static readonly SecurityIdentifierAlias SystemIntegrityLevel;
        public static readonly SecurityIdentifierAlias ServerOperators;
        public static readonly SecurityIdentifierAlias ServiceLogonUser;
        public static readonly SecurityIdentifierAlias LocalSystem;
        public static readonly SecurityIdentifierAlias Everyone;

        /// <summary>
        /// Backs both lookup methods; it is filled only after every field above has been assigned,
        /// so no null entry is ever added.
        /// </summary>
        private static readonly SecurityIdentifierAliasCollection _mappings;

        /// <summary>
        /// The field assignments must come before the Add calls: static readonly fields start as
        /// null, so adding a field before assigning it would store null.
        /// </summary>
        static SecurityIdentifierAliasManager()
        {
            // One-argument form: the string is parsed and Rid comes from its last part, so S-1-5-7
            // yields 7 and S-1-5-32-548 yields 548.
            AnonymousLogon = new SecurityIdentifierAlias("S-1-5-7", SecurityIdentifierAliasType.ForeignSecurityPrincipal);
            AccountOperators = new SecurityIdentifierAlias("S-1-5-32-548", SecurityIdentifierAliasType.Group);
            AuthenticatedUsers = new SecurityIdentifierAlias("S-1-5-11", SecurityIdentifierAliasType.ForeignSecurityPrincipal);
            BuiltInAdministrators = new SecurityIdentifierAlias("S-1-5-32-544", SecurityIdentifierAliasType.Group);
            BuiltInGuests = new SecurityIdentifierAlias("S-1-5-32-546", SecurityIdentifierAliasType.Group);
            BackupOperators = new SecurityIdentifierAlias("S-1-5-32-551", SecurityIdentifierAliasType.Group);
            BuiltInUsers = new SecurityIdentifierAlias("S-1-5-32-545", SecurityIdentifierAliasType.Group);
            // Two-argument form: Alias is only the prefix S-1-5-21, Sid stays null and Rid is 517
            // as passed, so Alias and Rid together identify this entry, not Sid.
            CertificatePublishers = new SecurityIdentifierAlias("S-1-5-21", 517, SecurityIdentifierAliasType.Group);
            CertificationAuthoritiesDcom = new SecurityIdentifierAlias("S-1-5-32-574", SecurityIdentifierAliasType.Group);
            // CreatorGroup and CreatorOwner come from the S-1-3 authority; their Rid values are 1
            // and 0, the last parts of their strings.
            CreatorGroup = new SecurityIdentifierAlias("S-1-3-1", SecurityIdentifierAliasType.ForeignSecurityPrincipal);
            CreatorOwner = new SecurityIdentifierAlias("S-1-3-0", SecurityIdentifierAliasType.ForeignSecurityPrincipal);
            // Several domain entries share the same Alias text S-1-5-21 and differ only by Rid,
            // which is 512, 515, 516, 514, 513 and 519 in this run of lines.
            DomainAdministrators = new SecurityIdentifierAlias("S-1-5-21", 512, SecurityIdentifierAliasType.Group);
            DomainComputers = new SecurityIdentifierAlias("S-1-5-21", 515, SecurityIdentifierAliasType.Group);
            DomainControllers = new SecurityIdentifierAlias("S-1-5-21", 516, SecurityIdentifierAliasType.Group);
            DomainGuests = new SecurityIdentifierAlias("S-1-5-21", 514, SecurityIdentifierAliasType.Group);
            DomainUsers = new SecurityIdentifierAlias("S-1-5-21", 513, SecurityIdentifierAliasType.Group);
            EnterpriseAdministrators = new SecurityIdentifierAlias("S-1-5-21", 519, SecurityIdentifierAliasType.Group);
            // Every entry typed ForeignSecurityPrincipal uses the one-argument form, so each of
            // them has a non-null Sid.
            EnterpriseDomainControllers = new SecurityIdentifierAlias("S-1-5-9", SecurityIdentifierAliasType.ForeignSecurityPrincipal);
            // These entries use the S-1-16 authority; Rid is 12288 here, and 4096, 8192 and 16384
            // for the low, medium and system entries.
            HighIntegrityLevel = new SecurityIdentifierAlias("S-1-16-12288", SecurityIdentifierAliasType.Other);
            InteractivelyLoggedOnUser = new SecurityIdentifierAlias("S-1-5-4", SecurityIdentifierAliasType.ForeignSecurityPrincipal);
            // The user-typed entries share the domain prefix too, and only Rid 500 and 501 set
            // them apart from the group entries.
            LocalAdministrator = new SecurityIdentifierAlias("S-1-5-21", 500, SecurityIdentifierAliasType.User);
            LocalGuest = new SecurityIdentifierAlias("S-1-5-21", 501, SecurityIdentifierAliasType.User);
            // LocalServiceAccount and NetworkServiceAccount parse to Rid 19 and 20; LocalSystem,
            // from S-1-5-18, gives 18.
            LocalServiceAccount = new SecurityIdentifierAlias("S-1-5-19", SecurityIdentifierAliasType.ForeignSecurityPrincipal);
            LowIntegrityLevel = new SecurityIdentifierAlias("S-1-16-4096", SecurityIdentifierAliasType.Other);
            MediumIntegrityLevel = new SecurityIdentifierAlias("S-1-16-8192", SecurityIdentifierAliasType.Other);
            PerformanceMonitorUsers = new SecurityIdentifierAlias("S-1-5-32-558", SecurityIdentifierAliasType.Group);
            NetworkConfigurationOperators = new SecurityIdentifierAlias("S-1-5-32-556", SecurityIdentifierAliasType.Group);
            NetworkServiceAccount = new SecurityIdentifierAlias("S-1-5-20", SecurityIdentifierAliasType.ForeignSecurityPrincipal);
            NetworkLogonUser = new SecurityIdentifierAlias("S-1-5-2", SecurityIdentifierAliasType.ForeignSecurityPrincipal);
            GroupPolicyAdministrators = new SecurityIdentifierAlias("S-1-5-21", 520, SecurityIdentifierAliasType.Group);
            PrinterOperators = new SecurityIdentifierAlias("S-1-5-32-550", SecurityIdentifierAliasType.Group);
            PrincipalSelf = new SecurityIdentifierAlias("S-1-5-10", SecurityIdentifierAliasType.ForeignSecurityPrincipal);
            PowerUsers = new SecurityIdentifierAlias("S-1-5-32-547", SecurityIdentifierAliasType.Other);
            RestrictedCode = new SecurityIdentifierAlias("S-1-5-12", SecurityIdentifierAliasType.ForeignSecurityPrincipal);
            TerminalServerUsers = new SecurityIdentifierAlias("S-1-5-32-555", SecurityIdentifierAliasType.Group);
            Replicator = new SecurityIdentifierAlias("S-1-5-32-552", SecurityIdentifierAliasType.Group);
            // Rids 498 and 553 come from the two-argument form like the other domain entries, so
            // their Sid is null.
            EnterpriseReadOnlyDomainControllers = new SecurityIdentifierAlias("S-1-5-21", 498, SecurityIdentifierAliasType.Group);
            RasServersGroup = new SecurityIdentifierAlias("S-1-5-21", 553, SecurityIdentifierAliasType.Group);
            PreW2kCompatibleAccess = new SecurityIdentifierAlias("S-1-5-32-554", SecurityIdentifierAliasType.Group);
            SchemaAdministrators = new SecurityIdentifierAlias("S-1-5-21", 518, SecurityIdentifierAliasType.Group);
            SystemIntegrityLevel = new SecurityIdentifierAlias("S-1-16-16384", SecurityIdentifierAliasType.Other);
            ServerOperators = new SecurityIdentifierAlias("S-1-5-32-549", SecurityIdentifierAliasType.Group);
            ServiceLogonUser = new SecurityIdentifierAlias("S-1-5-6", SecurityIdentifierAliasType.ForeignSecurityPrincipal);
            LocalSystem = new SecurityIdentifierAlias("S-1-5-18", SecurityIdentifierAliasType.ForeignSecurityPrincipal);
            // Everyone parses to Rid 0, since 0 is the last part of S-1-1-0.
            Everyone = new SecurityIdentifierAlias("S-1-1-0", SecurityIdentifierAliasType.ForeignSecurityPrincipal);

            // Adds every public field once, in declaration order. The entries are shared
            // references, so the collection and the fields hand out the same objects.
            _mappings = new SecurityIdentifierAliasCollection();
            _mappings.Add(AnonymousLogon);
            _mappings.Add(AccountOperators);
            _mappings.Add(AuthenticatedUsers);
            _mappings.Add(BuiltInAdministrators);
            _mappings.Add(BuiltInGuests);
            _mappings.Add(BackupOperators);
            _mappings.Add(BuiltInUsers);
            _mappings.Add(CertificatePublishers);
            _mappings.Add(CertificationAuthoritiesDcom);
            _mappings.Add(CreatorGroup);
            _mappings.Add(CreatorOwner);
            _mappings.Add(DomainAdministrators);
            _mappings.Add(DomainComputers);
            _mappings.Add(DomainControllers);
            _mappings.Add(DomainGuests);
            _mappings.Add(DomainUsers);
            _mappings.Add(EnterpriseAdministrators);
            _mappings.Add(EnterpriseDomainControllers);
            _mappings.Add(HighIntegrityLevel);
            _mappings.Add(InteractivelyLoggedOnUser);
            _mappings.Add(LocalAdministrator);
            _mappings.Add(LocalGuest);
            _mappings.Add(LocalServiceAccount);
            _mappings.Add(LowIntegrityLevel);
            _mappings.Add(MediumIntegrityLevel);
            _mappings.Add(PerformanceMonitorUsers);
            _mappings.Add(NetworkConfigurationOperators);
            _mappings.Add(NetworkServiceAccount);
            _mappings.Add(NetworkLogonUser);
            _mappings.Add(GroupPolicyAdministrators);
            _mappings.Add(PrinterOperators);
            _mappings.Add(PrincipalSelf);
            _mappings.Add(PowerUsers);
            _mappings.Add(RestrictedCode);
            _mappings.Add(TerminalServerUsers);
            _mappings.Add(Replicator);
            _mappings.Add(EnterpriseReadOnlyDomainControllers);
            _mappings.Add(RasServersGroup);
            _mappings.Add(PreW2kCompatibleAccess);
            _mappings.Add(SchemaAdministrators);
            _mappings.Add(SystemIntegrityLevel);
            _mappings.Add(ServerOperators);
            _mappings.Add(ServiceLogonUser);
            _mappings.Add(LocalSystem);
            // Once this line runs the table is complete; nothing in this class adds or removes
            // entries afterwards.
            _mappings.Add(Everyone);
        }

        /// <summary>
        /// Lookup is by the Alias string, passed straight to the collection's indexer. For every
        /// domain-relative entry that string is S-1-5-21.
        /// </summary>
        public static SecurityIdentifierAlias GetSecurityIdentifierAlias(string alias)
        {
            return _mappings[alias];
        }

        /// <summary>
        /// Returns a snapshot: the entries are copied into a new list and wrapped, so callers can
        /// read them but cannot add to or remove from the shared table.
        /// </summary>
        public static ReadOnlyCollection<SecurityIdentifierAlias> GetSecurityIdentifierAliases()
        {
            SecurityIdentifierAlias alias = null;
            // The list is local to each call, so separate callers each get their own copy.
            var list = new List<SecurityIdentifierAlias>();

            // Copies the entries in the collection's enumeration order, building a new list on
            // every call.
            foreach (var item in _mappings)
            {
                alias = item;

                list.Add(alias);
            }

            // Because the wrapper sits over a private list, even a cast back to IList cannot
            // change the contents; its mutating members throw NotSupportedException.
            return new ReadOnlyCollection<SecurityIdentifierAlias>(list);
        }
    }
}
