/*
 * Reads one site collection's data from entries of the snapshot archive, each entry located
 * through the SiteCollectionPath handed in by the archive reader. Every method passes one path, a
 * stream-reader policy and a converter to Helper.GetZipArchiveEnumerable. CSV tables go through
 * the policy decorated to discard the header line and then through the entity's ConvertFromCsv.
 * The administrator and sharing-domain lists use the undecorated policy, so their first line is
 * kept as data. The reader holds no state beyond the path set and the policy, so its methods can
 * be called in any order.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity;
using SiteCollection = Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader
{
    internal class SiteCollectionReaderArchive : ISiteCollectionReader
    {
        private readonly PathResolver.SiteCollectionPath siteCollectionPath;
        /// <summary>
        /// The same policy instance is shared with every other reader the archive reader creates,
        /// so all of them open streams from one archive.
        /// </summary>
        private readonly IContextCreationPolicy<System.IO.StreamReader, string> policyStreamReader;

        public SiteCollectionReaderArchive(PathResolver.SiteCollectionPath siteCollectionPath, IContextCreationPolicy<System.IO.StreamReader, string> policyStreamReader) {

            this.siteCollectionPath = Throw.IfNullElseReturn(siteCollectionPath, nameof(siteCollectionPath));
            this.policyStreamReader = Throw.IfNullElseReturn(policyStreamReader, nameof(policyStreamReader));
        }

        /// <summary>
        /// Unlike the common reader's First, FirstOrDefault returns null when the metrics entry
        /// yields no records, so callers must handle a missing metrics record.
        /// </summary>
        public SiteCollection.SiteCollectionMetrics GetMetrics()
             => Helper.GetZipArchiveEnumerable(siteCollectionPath.Metrics, policyStreamReader.DecorateStreamCreationPolicyWithHeaderDiscarding(), Entity.SiteCollection.SiteCollectionMetrics.ConvertFromCsv).FirstOrDefault();

        /// <summary>
        /// Each string the helper yields is parsed with int.Parse, so a value such as "17" becomes
        /// 17, while a non-numeric value such as "abc" throws FormatException.
        /// </summary>
        public IEnumerable<int> GetAdministrators()
            => Helper.GetZipArchiveEnumerable(siteCollectionPath.Administrators, policyStreamReader, int.Parse);

        /// <summary>
        /// The identity converter x =&gt; x returns the domain strings exactly as read, with no
        /// trimming or case change.
        /// </summary>
        public IEnumerable<string> GetSharingDomainAllowList() {
            return Helper.GetZipArchiveEnumerable(siteCollectionPath.SharingDomainAllowList, policyStreamReader, x => x);
        }

        public IEnumerable<string> GetSharingDomainBlockList() {
            return Helper.GetZipArchiveEnumerable(siteCollectionPath.SharingDomainBlockList, policyStreamReader, x => x);
        }

        /// <summary>
        /// The remaining methods all follow this pattern: the header row is dropped and each
        /// remaining row is converted by the matching entity type's ConvertFromCsv.
        /// </summary>
        public IEnumerable<SiteCollection.PrincipalPermission> GetPrincipalPermissions()
            => Helper.GetZipArchiveEnumerable(siteCollectionPath.PrincipalPermission, policyStreamReader.DecorateStreamCreationPolicyWithHeaderDiscarding(), Entity.SiteCollection.PrincipalPermission.ConvertFromCsv);

        public IEnumerable<SiteCollection.SpoGroupMembership> GetSpoGroupMemberships()
            => Helper.GetZipArchiveEnumerable(siteCollectionPath.SpoGroupMembership, policyStreamReader.DecorateStreamCreationPolicyWithHeaderDiscarding(), Entity.SiteCollection.SpoGroupMembership.ConvertFromCsv);

        public IEnumerable<SiteCollection.SpoGroupPermission> GetSpoGroupPermissions()
            => Helper.GetZipArchiveEnumerable(siteCollectionPath.SpoGroupPermission, policyStreamReader.DecorateStreamCreationPolicyWithHeaderDiscarding(), Entity.SiteCollection.SpoGroupPermission.ConvertFromCsv);

        public IEnumerable<SiteCollection.SpoGroup> GetSpoGroups()
            => Helper.GetZipArchiveEnumerable(siteCollectionPath.SpoGroup, policyStreamReader.DecorateStreamCreationPolicyWithHeaderDiscarding(), Entity.SiteCollection.SpoGroup.ConvertFromCsv);

        public IEnumerable<SiteCollection.SpoObject> GetSpoObjects()
            => Helper.GetZipArchiveEnumerable(siteCollectionPath.SpoObject, policyStreamReader.DecorateStreamCreationPolicyWithHeaderDiscarding(), Entity.SiteCollection.SpoObject.ConvertFromCsv);

        public IEnumerable<SiteCollection.ObjectsSubtreeInfo> GetSubtreeInfos()
            => Helper.GetZipArchiveEnumerable(siteCollectionPath.ObjectsSubtreeInfo, policyStreamReader.DecorateStreamCreationPolicyWithHeaderDiscarding(), Entity.SiteCollection.ObjectsSubtreeInfo.ConvertFromCsv);

        public IEnumerable<SiteCollection.EffectivePrincipalPermission> GetEffectivePrincipalPermissions()
            => Helper.GetZipArchiveEnumerable(siteCollectionPath.EffectivePricncipalPermission, policyStreamReader.DecorateStreamCreationPolicyWithHeaderDiscarding(), Entity.SiteCollection.EffectivePrincipalPermission.ConvertFromCsv);

        public IEnumerable<SiteCollection.SharingLink> GetSharingLinks()
            => Helper.GetZipArchiveEnumerable(siteCollectionPath.SharingLink, policyStreamReader.DecorateStreamCreationPolicyWithHeaderDiscarding(), Entity.SiteCollection.SharingLink.ConvertFromCsv);

        public IEnumerable<SiteCollection.SharingLinkMembership> GetSharingLinkMemberships()
            => Helper.GetZipArchiveEnumerable(siteCollectionPath.SharingLinkMembership, policyStreamReader.DecorateStreamCreationPolicyWithHeaderDiscarding(), Entity.SiteCollection.SharingLinkMembership.ConvertFromCsv);
    }
}
