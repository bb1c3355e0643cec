/*
 * Holds up to seven read-only snapshot storages, one for each kind of lookup, each assigned by
 * whoever builds the holder and left null otherwise. Disposing the holder disposes every storage
 * that is set, in the order the properties are declared, and skips the null ones.
 */
using System;
using System.Security.Principal;

namespace Ellavan.ADA.Common.Snapshot
{
    public class SnapshotStorageHolder : IDisposable
    {

        /// <summary>
        /// Each field backs one property below; OrganizationalUnitStorage is backed by
        /// m_eaDeactivatedUserSid and ManagerUsersStorage by m_managerSid.
        /// </summary>
        private SnapshotReadOnlyStorage<SecurityIdentifier> m_objectSidData;
        private SnapshotReadOnlyStorage<int> m_primaryGroupIdUsers;
        private SnapshotReadOnlyStorage<string> m_objCategories;
        private SnapshotReadOnlyStorage<Guid> m_objectGuids;
        private SnapshotReadOnlyStorage<string> m_objectDns;
        private SnapshotReadOnlyStorage<Guid> m_managerSid;
        private SnapshotReadOnlyStorage<Guid> m_eaDeactivatedUserSid;

        /// <summary>
        /// Setters replace the reference without disposing any storage already held, so Dispose
        /// reaches only the storages current at that time.
        /// </summary>
        public SnapshotReadOnlyStorage<SecurityIdentifier> SecurityIdentifierStorage
        {
            get
            {
                return this.m_objectSidData;
            }

            set
            {
                this.m_objectSidData = value;
            }
        }

        public SnapshotReadOnlyStorage<int> PrimaryGroupUsersStorage
        {
            get
            {
                return this.m_primaryGroupIdUsers;
            }

            set
            {
                this.m_primaryGroupIdUsers = value;
            }
        }

        public SnapshotReadOnlyStorage<string> ObjectTypeStorage
        {
            get
            {
                return this.m_objCategories;
            }

            set
            {
                this.m_objCategories = value;
            }
        }

        public SnapshotReadOnlyStorage<Guid> ObjectGuidStorage
        {
            get
            {
                return this.m_objectGuids;
            }

            set
            {
                this.m_objectGuids = value;
            }
        }

        public SnapshotReadOnlyStorage<string> DnStorage
        {
            get
            {
                return this.m_objectDns;
            }

            set
            {
                this.m_objectDns = value;
            }
        }

        public SnapshotReadOnlyStorage<Guid> ManagerUsersStorage
        {
            get
            {
                return this.m_managerSid;
            }

            set
            {
                this.m_managerSid = value;
            }
        }

        public SnapshotReadOnlyStorage<Guid> OrganizationalUnitStorage
        {
            get
            {
                return this.m_eaDeactivatedUserSid;
            }

            set
            {
                this.m_eaDeactivatedUserSid = value;
            }
        }

        /// <summary>
        /// The null-conditional calls let a holder from a creator without DN builders be disposed
        /// with its DN, manager and OU storages unset. Nothing is cleared or flagged here, so a
        /// second call passes Dispose to the same storages again.
        /// </summary>
        public void Dispose()
        {
            SecurityIdentifierStorage?.Dispose();
            PrimaryGroupUsersStorage?.Dispose();
            ObjectTypeStorage?.Dispose();
            ObjectGuidStorage?.Dispose();
            DnStorage?.Dispose();
            ManagerUsersStorage?.Dispose();
            OrganizationalUnitStorage?.Dispose();
        }
    }
}
