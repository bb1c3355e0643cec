/*
 * Presents a Version0_PolluxBeta site collection reader through the current ISiteCollectionReader
 * interface. Group, object, membership and permission sequences are read from the wrapped reader
 * and passed to the matching converter, which the ISiteCollectionConverter supplies on each call.
 * Administrators pass through as plain ids. Metrics come from ObsoleteSnapshotConvertingConstants,
 * and subtree, effective permission, sharing domain and sharing link data are empty sequences.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_PolluxBeta
{
    internal class SiteCollectionReaderConvertingAdapter: ISiteCollectionReader
    {
        private readonly Obsolete.Version0_PolluxBeta.Reader.ISiteCollectionReader          _readerOriginal;
        private readonly ISiteCollectionConverter                                           _converter;
        /// <summary>
        /// Both references are stored as given; SnapshotReaderConvertingAdapter builds one of these
        /// for each GetSiteCollectionSnapshotReader call.
        /// </summary>
        public SiteCollectionReaderConvertingAdapter(Obsolete.Version0_PolluxBeta.Reader.ISiteCollectionReader reader, ISiteCollectionConverter converter)
        {
            _readerOriginal = reader;
            _converter      = converter;
        }
        
        public SiteCollectionMetrics GetMetrics()
        {
            // Not read from the wrapped reader.
            return ObsoleteSnapshotConvertingConstants.SiteCollection.SiteCollectionMetrics;
        }

        public IEnumerable<int> GetAdministrators()
        {
            // Administrator ids need no conversion and are returned as the wrapped reader yields
            // them.
            return _readerOriginal.GetAdministrators();
        }

        public IEnumerable<SpoGroup> GetSpoGroups()
        {
            // A converter is fetched from _converter on every call, and the whole source sequence
            // goes to it in one Convert call.
            return _converter.GetSpoGroupConverter().Convert(_readerOriginal.GetSpoGroups());
        }

        public IEnumerable<SpoObject> GetSpoObjects()
        {
            return _converter.GetSpoObjectConverter().Convert(_readerOriginal.GetSpoObjects());
        }

        public IEnumerable<SpoGroupMembership> GetSpoGroupMemberships()
        {
            return _converter.GetSpoGroupMembershipConverter().Convert(_readerOriginal.GetSpoGroupMemberships());
        }

        public IEnumerable<SpoGroupPermission> GetSpoGroupPermissions()
        {
            return _converter.GetSpoGroupPermissionConverter().Convert(_readerOriginal.GetSpoGroupPermissions());
        }

        public IEnumerable<PrincipalPermission> GetPrincipalPermissions()
        {
            return _converter.GetPrincipalPermissionConverter().Convert(_readerOriginal.GetPrincipalPermissions());
        }

        public IEnumerable<ObjectsSubtreeInfo> GetSubtreeInfos()
        {
            // From here on, every method returns an empty sequence without calling the wrapped
            // reader.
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
