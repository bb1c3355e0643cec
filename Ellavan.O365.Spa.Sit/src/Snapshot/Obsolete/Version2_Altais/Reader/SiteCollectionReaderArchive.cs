/*
 * Reads the data sets of one site collection from a snapshot zip archive. Each getter takes an
 * entry name from the SiteCollectionPath and passes it to Helper.GetZipArchiveEnumerable, together
 * with the shared stream-reader creation policy and a converter for each line. CSV entries use a
 * policy wrapped to discard the header row before their type's ConvertFromCsv runs. The
 * administrator and sharing-domain entries use the plain policy, so every line, including the
 * first, is treated as data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;
using System.IO;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Reader
{
    internal class SiteCollectionReaderArchive : ISiteCollectionReader
    {
        /// <summary>
        /// Both dependencies go through the Throw guard helpers before they are stored; the policy
        /// is what turns an entry name into a StreamReader over the archive.
        /// </summary>
        public SiteCollectionReaderArchive(SiteCollectionPath siteCollectionPath, IContextCreationPolicy<StreamReader, string> streamReaderContextCreationPolicy)
        {
            _siteCollectionPath = Throw.IfNullElseReturn(siteCollectionPath, o.kl(584465954));
            _streamReaderContextCreationPolicy = Throw.IfNullElseReturn(streamReaderContextCreationPolicy, o.kl(584465965));
        }

        public SiteCollectionMetrics GetMetrics()
        {
            var metricsString = _siteCollectionPath.Metrics;
            // Only the first converted row is kept, so an entry with no data rows after the header
            // yields default(SiteCollectionMetrics) rather than an exception from this line.
            var value = Helper.GetZipArchiveEnumerable(metricsString, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(_streamReaderContextCreationPolicy), SiteCollectionMetrics.ConvertFromCsv).FirstOrDefault();
            return value;
        }

        public IEnumerable<int> GetAdministrators()
        {
            var administratorsString = _siteCollectionPath.Administrators;
            // No header is skipped and each line goes straight to int.Parse, so the entry must
            // hold bare integers, one per line; a header, blank or non-numeric line makes
            // int.Parse throw FormatException when that line is converted.
            var value = Helper.GetZipArchiveEnumerable(administratorsString, _streamReaderContextCreationPolicy, int.Parse);
            return value;
        }

        public IEnumerable<string> GetSharingDomainAllowList()
        {
            var sharingDomainAllowListString = _siteCollectionPath.SharingDomainAllowList;
            // The identity converter returns each line unchanged, so domain names come back
            // exactly as stored, with no trimming and no header skipped.
            var value = Helper.GetZipArchiveEnumerable(sharingDomainAllowListString, _streamReaderContextCreationPolicy, (s) => s);
            return value;
        }

        public IEnumerable<string> GetSharingDomainBlockList()
        {
            var sharingDomainBlockListString = _siteCollectionPath.SharingDomainBlockList;
            // Same plain, headerless read as the allow list, against the block-list entry.
            var value = Helper.GetZipArchiveEnumerable(sharingDomainBlockListString, _streamReaderContextCreationPolicy, (s) => s);
            return value;
        }

        public IEnumerable<PrincipalPermission> GetPrincipalPermissions()
        {
            var principalPermissionString = _siteCollectionPath.PrincipalPermission;
            var value = Helper.GetZipArchiveEnumerable(principalPermissionString, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(_streamReaderContextCreationPolicy), PrincipalPermission.ConvertFromCsv);
            return value;
        }

        public IEnumerable<SpoGroupMembership> GetSpoGroupMemberships()
        {
            var spoGroupMembershipString = _siteCollectionPath.SpoGroupMembership;
            var value = Helper.GetZipArchiveEnumerable(spoGroupMembershipString, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(_streamReaderContextCreationPolicy), SpoGroupMembership.ConvertFromCsv);
            return value;
        }

        public IEnumerable<SpoGroupPermission> GetSpoGroupPermissions()
        {
            var spoGroupPermissionString = _siteCollectionPath.SpoGroupPermission;
            var value = Helper.GetZipArchiveEnumerable(spoGroupPermissionString, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(_streamReaderContextCreationPolicy), SpoGroupPermission.ConvertFromCsv);
            return value;
        }

        public IEnumerable<SpoGroup> GetSpoGroups()
        {
            var spoGroupFileName = _siteCollectionPath.SpoGroup;
            // Same header-discarding CSV read as the other entity getters; only the entry name and
            // the converter differ.
            var value = Helper.GetZipArchiveEnumerable(spoGroupFileName, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(_streamReaderContextCreationPolicy), SpoGroup.ConvertFromCsv);
            return value;
        }

        public IEnumerable<SpoObject> GetSpoObjects()
        {
            var spoObjectFileName = _siteCollectionPath.SpoObject;
            var value = Helper.GetZipArchiveEnumerable(spoObjectFileName, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(_streamReaderContextCreationPolicy), SpoObject.ConvertFromCsv);
            return value;
        }

        public IEnumerable<ObjectsSubtreeInfo> GetSubtreeInfos()
        {
            var fileName = _siteCollectionPath.ObjectsSubtreeInfo;
            var value = Helper.GetZipArchiveEnumerable(fileName, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(_streamReaderContextCreationPolicy), ObjectsSubtreeInfo.ConvertFromCsv);
            return value;
        }

        public IEnumerable<EffectivePrincipalPermission> GetEffectivePrincipalPermissions()
        {
            var fileName = _siteCollectionPath.EffectivePricncipalPermission;
            var value = Helper.GetZipArchiveEnumerable(fileName, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(_streamReaderContextCreationPolicy), EffectivePrincipalPermission.ConvertFromCsv);
            return value;
        }

        public IEnumerable<SharingLink> GetSharingLinks()
        {
            var fileName = _siteCollectionPath.SharingLink;
            var value = Helper.GetZipArchiveEnumerable(fileName, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(_streamReaderContextCreationPolicy), SharingLink.ConvertFromCsv);
            return value;
        }

        public IEnumerable<SharingLinkMembership> GetSharingLinkMemberships()
        {
            var value = Helper.GetZipArchiveEnumerable<SharingLinkMembership>(_siteCollectionPath.SharingLinkMembership, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(_streamReaderContextCreationPolicy), SharingLinkMembership.ConvertFromCsv);
            return value;
        }

        /// <summary>
        /// Supplies the entry name for each data set; one instance covers the site collection
        /// version it was resolved for.
        /// </summary>
        private readonly SiteCollectionPath _siteCollectionPath;

        /// <summary>
        /// Builds a StreamReader for an entry name. It is used bare for the headerless entries and
        /// wrapped anew on every call for the CSV entries.
        /// </summary>
        private readonly IContextCreationPolicy<StreamReader, string> _streamReaderContextCreationPolicy;
    }
}
