/*
 * Presents a Version1_Meissa site-collection reader through the current ISiteCollectionReader
 * interface. Administrators pass straight through. Permissions, group memberships, group
 * permissions, groups and objects are each mapped one at a time through the shared EntityConverter
 * as the caller enumerates. Metrics come from a fixed constant, and the subtree,
 * effective-permission, sharing-domain and sharing-link sequences are always empty. The adapter
 * holds no state beyond its two injected collaborators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Reader;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version1_Meissa
{
    internal class SiteCollectionSnapshotReaderConvertingAdapter : ISiteCollectionReader
    {
        private readonly Obsolete.Version1_Meissa.Reader.ISiteCollectionReader oldReader;
        private readonly EntityConverter converter;

        public SiteCollectionSnapshotReaderConvertingAdapter(Obsolete.Version1_Meissa.Reader.ISiteCollectionReader oldReader, EntityConverter converter)
        {
            // Both collaborators go through Throw.IfNull before either field is stored.
            Throw.IfNull(oldReader, nameof(oldReader));
            Throw.IfNull(converter, nameof(converter));

            this.oldReader = oldReader;
            this.converter = converter;
        }
        
        /// <summary>
        /// Metrics are not read from the old reader, so every call returns the same shared constant
        /// from ObsoleteSnapshotConvertingConstants.
        /// </summary>
        public SiteCollectionMetrics GetMetrics()
        {
            return ObsoleteSnapshotConvertingConstants.SiteCollection.SiteCollectionMetrics;
        }

        /// <summary>
        /// Administrator ids are ints in both formats, so the old sequence is returned without
        /// conversion.
        /// </summary>
        public IEnumerable<int> GetAdministrators()
        {
            return oldReader.GetAdministrators();
        }

        public IEnumerable<PrincipalPermission> GetPrincipalPermissions()
        {
            // The old reader's method runs at once, but Select defers the mapping, so each entity
            // is converted only when the result is enumerated, and again on every re-enumeration.
            return oldReader.GetPrincipalPermissions().Select(converter.Convert);
        }

        public IEnumerable<SpoGroupMembership> GetSpoGroupMemberships()
        {
            return oldReader.GetSpoGroupMemberships().Select(converter.Convert);
        }

        public IEnumerable<SpoGroupPermission> GetSpoGroupPermissions()
        {
            return oldReader.GetSpoGroupPermissions().Select(converter.Convert);
        }

        public IEnumerable<SpoGroup> GetSpoGroups()
        {
            return oldReader.GetSpoGroups().Select(converter.Convert);
        }

        public IEnumerable<SpoObject> GetSpoObjects()
        {
            return oldReader.GetSpoObjects().Select(converter.Convert);
        }

        /// <summary>
        /// The remaining categories get empty sequences rather than null, so consumers can
        /// enumerate them and find no entries.
        /// </summary>
        public IEnumerable<ObjectsSubtreeInfo> GetSubtreeInfos()
        {
            return Enumerable.Empty<ObjectsSubtreeInfo>();
        }

        public IEnumerable<EffectivePrincipalPermission> GetEffectivePrincipalPermissions()
        {
            return Enumerable.Empty<EffectivePrincipalPermission>();
        }

        public IEnumerable<string> GetSharingDomainAllowList()
        {
            return Enumerable.Empty<string>();
        }

        public IEnumerable<string> GetSharingDomainBlockList()
        {
            return Enumerable.Empty<string>();
        }

        public IEnumerable<SharingLink> GetSharingLinks()
        {
            return Enumerable.Empty<SharingLink>();
        }

        public IEnumerable<SharingLinkMembership> GetSharingLinkMemberships()
        {
            return Enumerable.Empty<SharingLinkMembership>();
        }
    }
}
