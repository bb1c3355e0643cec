/*
 * Collects snapshot lines into a set of optional map builders and later turns their maps into
 * read-only storages over one snapshot reader. Each setter registers a builder in a shared list,
 * and Append and Clear forward to every registered builder in registration order, so lines must be
 * fed through Append before CreateStorageHolder asks the builders for their maps. A builder left
 * unset stays null and yields no storage. The DN storage is created before the manager and
 * organizational-unit storages because their maps are built from it.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.Snapshot
{
    public class SnapshotStorageCreator : IContentsStorage
    {
        private IObjectPropertiesMapBuilder<SecurityIdentifier> m_objectSidMapBuilder = null;
        private IObjectPropertiesMapBuilder<int> m_primaryGroupIdMapBuilder = null;
        private IObjectPropertiesMapBuilder<string> m_objCategoryMapBuilder = null;
        private IObjectPropertiesMapBuilder<Guid> m_objGuidMapBuilder = null;
        private IObjectPropertiesMapBuilder<string> m_objDnMapBuilder = null;
        private SnapshotMapStorage m_ouMapBuilder = null;
        private GuidContentsStorage m_managerMapBuilder = null;

        /// <summary>
        /// Holds every builder passed to a setter, in call order; calling the same setter twice
        /// keeps both builders in this list, while the typed field points only to the last one.
        /// </summary>
        private readonly List<IContentsStorage> m_createStorages = new List<IContentsStorage>();


        public SnapshotStorageCreator()
        {
        }

        /// <summary>
        /// A null builder is ignored, as in every setter here. The explicit cast throws
        /// InvalidCastException when the builder does not implement IContentsStorage, so each
        /// builder given to a setter must also accept Append and Clear.
        /// </summary>
        internal void SetSidMapBuilder(IObjectPropertiesMapBuilder<SecurityIdentifier> map)
        {
            if (map == null)
            {
                return;
            }

            this.m_objectSidMapBuilder = map;
            this.m_createStorages.Add((IContentsStorage)map);
        }

        internal void SetPrimaryGroupMapBuilder(IObjectPropertiesMapBuilder<int> map)
        {
            if (map == null)
            {
                return;
            }

            this.m_primaryGroupIdMapBuilder = map;
            this.m_createStorages.Add((IContentsStorage)map);
        }

        internal void SetObjectTypeMapBuilder(IObjectPropertiesMapBuilder<string> map)
        {
            if (map == null)
            {
                return;
            }

            this.m_objCategoryMapBuilder = map;
            this.m_createStorages.Add((IContentsStorage)map);
        }

        internal void SetGuidMapBuilder(IObjectPropertiesMapBuilder<Guid> map)
        {
            if (map == null)
            {
                return;
            }

            this.m_objGuidMapBuilder = map;
            this.m_createStorages.Add((IContentsStorage)map);
        }

        internal void SetDnMapBuilder(IObjectPropertiesMapBuilder<string> map)
        {
            if (map == null)
            {
                return;
            }

            this.m_objDnMapBuilder = map;
            this.m_createStorages.Add((IContentsStorage)map);
        }

        /// <summary>
        /// Unlike the builders above, this storage produces its map later from the DN storage
        /// through BuildObjectMap rather than through BuildMap.
        /// </summary>
        internal void SetManagerMapBuilder(GuidContentsStorage map)
        {
            if (map == null)
            {
                return;
            }

            this.m_managerMapBuilder = map;
            this.m_createStorages.Add((IContentsStorage)map);
        }

        internal void SetOrganizationalUnitMapBuilder(SnapshotMapStorage map)
        {
            if (map == null)
            {
                return;
            }

            this.m_ouMapBuilder = map;
            this.m_createStorages.Add((IContentsStorage)map);
        }

        /// <summary>
        /// Forwards one line and its stream position to each registered builder; with no builders
        /// registered, the line goes nowhere.
        /// </summary>
        public void Append(string contents, long position)
        {
            foreach (var storage in this.m_createStorages)
            {
                storage.Append(contents, position);
            }
        }

        public void Clear()
        {
            foreach (var storage in this.m_createStorages)
            {
                storage.Clear();
            }
        }

        /// <summary>
        /// Every storage created here receives the same snapshotReader and the same header-line
        /// flag.
        /// </summary>
        internal SnapshotStorageHolder CreateStorageHolder(PositionableStreamReader snapshotReader, string domainName, bool hasHeaderLine)
        {
            var holder = new SnapshotStorageHolder();

            if (this.m_objGuidMapBuilder != null)
            {
                holder.ObjectGuidStorage = new SnapshotReadOnlyStorage<Guid>(this.m_objGuidMapBuilder.BuildMap(), snapshotReader, domainName, hasHeaderLine);
            }

            if (this.m_objCategoryMapBuilder != null)
            {
                holder.ObjectTypeStorage = new SnapshotReadOnlyStorage<string>(this.m_objCategoryMapBuilder.BuildMap(), snapshotReader, domainName, hasHeaderLine);
            }

            if (this.m_primaryGroupIdMapBuilder != null)
            {
                holder.PrimaryGroupUsersStorage = new SnapshotReadOnlyStorage<int>(this.m_primaryGroupIdMapBuilder.BuildMap(), snapshotReader, domainName, hasHeaderLine);
            }

            if (this.m_objectSidMapBuilder != null)
            {
                holder.SecurityIdentifierStorage = new SnapshotReadOnlyStorage<SecurityIdentifier>(this.m_objectSidMapBuilder.BuildMap(), snapshotReader, domainName, hasHeaderLine);
            }

            if (this.m_objDnMapBuilder != null)
            {
                holder.DnStorage = new SnapshotReadOnlyStorage<string>(this.m_objDnMapBuilder.BuildMap(), snapshotReader, domainName, hasHeaderLine);
            }

            // Relies on holder.DnStorage being assigned above; without a DN builder, the manager
            // map is built from null.
            if (this.m_managerMapBuilder != null)
            {
                holder.ManagerUsersStorage = new SnapshotReadOnlyStorage<Guid>(this.m_managerMapBuilder.BuildObjectMap(holder.DnStorage), snapshotReader, domainName, hasHeaderLine);
            }

            // Like the manager map, this map is built from the DN storage, so it also depends on
            // DnStorage being assigned first.
            if (this.m_ouMapBuilder != null)
            {
                holder.OrganizationalUnitStorage = new SnapshotReadOnlyStorage<Guid>(this.m_ouMapBuilder.BuildObjectPropertiesMap(holder.DnStorage, false), snapshotReader, domainName, hasHeaderLine);
            }

            return holder;
        }
    }
}
