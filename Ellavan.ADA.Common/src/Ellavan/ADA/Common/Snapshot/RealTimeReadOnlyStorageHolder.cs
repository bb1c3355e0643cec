/*
 * Holds the six real-time storages, one for each lookup key, and exposes each through a read-only
 * property without any logic of its own.
 */
namespace Ellavan.ADA.Common.Snapshot
{
    using System;
    using System.Security.Principal;

    public class RealTimeReadOnlyStorageHolder
    {
        private readonly IObjectPropertiesReadOnlyStorage<string> storageDistinguishedName;

        private readonly IObjectPropertiesReadOnlyStorage<string> storageObjectType;

        private readonly IObjectPropertiesReadOnlyStorage<Guid> storageManagerUsers;

        private readonly IObjectPropertiesReadOnlyStorage<Guid> storageOrganizationalUnitChildren;

        private readonly IObjectPropertiesReadOnlyStorage<SecurityIdentifier> storageSecurityIdentifier;

        private readonly IObjectPropertiesReadOnlyStorage<Guid> storageSnapshot;

        /// <summary>
        /// Stores the arguments as given with no null checks. The parameter order (object id, SID,
        /// DN, type, manager users, OU children) differs from the order of the properties below.
        /// </summary>
        public RealTimeReadOnlyStorageHolder(
            IObjectPropertiesReadOnlyStorage<Guid> storage,
            IObjectPropertiesReadOnlyStorage<SecurityIdentifier> sidStorage,
            IObjectPropertiesReadOnlyStorage<string> distinguishedNameStorage,
            IObjectPropertiesReadOnlyStorage<string> typeStorage,
            IObjectPropertiesReadOnlyStorage<Guid> managerUsersStorage,
            IObjectPropertiesReadOnlyStorage<Guid> organizationalUnitChildrenStorage)
        {
            this.storageSnapshot = storage;
            this.storageSecurityIdentifier = sidStorage;
            this.storageDistinguishedName = distinguishedNameStorage;
            this.storageObjectType = typeStorage;
            this.storageManagerUsers = managerUsersStorage;
            this.storageOrganizationalUnitChildren = organizationalUnitChildrenStorage;
        }

        public IObjectPropertiesReadOnlyStorage<string> DistinguishedNameStorage => this.storageDistinguishedName;

        public IObjectPropertiesReadOnlyStorage<string> TypeStorage => this.storageObjectType;

        public IObjectPropertiesReadOnlyStorage<Guid> ManagerUsersStorage => this.storageManagerUsers;

        public IObjectPropertiesReadOnlyStorage<Guid> OrganizationalUnitChildrenStorage => this.storageOrganizationalUnitChildren;

        public IObjectPropertiesReadOnlyStorage<SecurityIdentifier> SecurityIdentifierStorage => this.storageSecurityIdentifier;

        /// <summary>
        /// Holds the object-id keyed storage, which is the first constructor argument.
        /// </summary>
        public IObjectPropertiesReadOnlyStorage<Guid> Storage => this.storageSnapshot;
    }
}
