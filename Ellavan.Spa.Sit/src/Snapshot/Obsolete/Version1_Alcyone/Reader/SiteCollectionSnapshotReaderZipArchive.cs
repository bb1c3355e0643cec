/*
 * Reads the snapshot tables of one site collection out of zip archives. Each getter pairs one
 * entry of the SiteCollectionPath with the shared zip creation policy and a line parser, and
 * passes them to GetZipArchiveEnumerable, so every getter opens and parses its file the same way.
 * The metrics getter instead returns a provider whose delegate reads two files and keeps only the
 * first record of each. Both fields are set once in the constructor and never change afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.PathResolver;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader
{
    internal class SiteCollectionSnapshotReaderZipArchive : ISiteCollectionSnapshotReader
    {
        private readonly SiteCollectionPath _siteCollectionSnapshotPath;
        /// <summary>
        /// Policy handed to every GetZipArchiveEnumerable call in this class; it is the only route
        /// by which these getters reach a StreamReader.
        /// </summary>
        private readonly IContextCreationPolicy<StreamReader, string> _zipCreationPolicy;

        public SiteCollectionSnapshotReaderZipArchive(SiteCollectionPath siteCollectionSnapshotPath, IContextCreationPolicy<StreamReader, string> zipCreationPolicy)
        {
            // Null arguments throw here at construction, so none of the getters needs its own null
            // check.
            _siteCollectionSnapshotPath = Throw.IfNullElseReturn(siteCollectionSnapshotPath, nameof(siteCollectionSnapshotPath));
            _zipCreationPolicy = Throw.IfNullElseReturn(zipCreationPolicy, nameof(zipCreationPolicy));
        }

        /// <summary>
        /// Nothing is read when this method returns; the Metric file and then the PostMetric file
        /// are read only when the wrapped delegate runs.
        /// </summary>
        public IProvider<SiteCollectionMetrics> GetMetricProvider() => new ProviderFunction<SiteCollectionMetrics>(() =>
        {
            // Only the first parsed record counts, and an empty file yields the default value
            // instead of throwing.
            var preSiteOsFoldersCountAndDocLibCount = _siteCollectionSnapshotPath.Metric.GetZipArchiveEnumerable(_zipCreationPolicy, PreSiteCollectionMetrics.ConvertFromCsv).FirstOrDefault();
            return new SiteCollectionMetrics(preSiteOsFoldersCountAndDocLibCount,
                _siteCollectionSnapshotPath.PostMetric.GetZipArchiveEnumerable(_zipCreationPolicy, PostSiteCollectionMetrics.ConvertFromCsv).FirstOrDefault());
        });

        /// <summary>
        /// int.Parse throws FormatException on any entry that is not a plain integer.
        /// </summary>
        public IEnumerable<int> GetEmptyGroupIdProvider()
                => _siteCollectionSnapshotPath.EmptyGroups.GetZipArchiveEnumerable(_zipCreationPolicy, int.Parse);

        public IEnumerable<SPUser> GetUserProvider()
            => _siteCollectionSnapshotPath.SPUser.GetZipArchiveEnumerable(_zipCreationPolicy, SPUser.ConvertFromCsv);

        public IEnumerable<SPGroupMembership> GetGroupMembershipProvider()
            => _siteCollectionSnapshotPath.SPGroupMembership.GetZipArchiveEnumerable(_zipCreationPolicy, SPGroupMembership.ConvertFromCsv);

        public IEnumerable<SPGroupPermission> GetGroupPermissionProvider()
            => _siteCollectionSnapshotPath.SPGroupPermission.GetZipArchiveEnumerable(_zipCreationPolicy, SPGroupPermission.ConvertFromCsv);

        public IEnumerable<Administrator> GetAdministratorProvider()
            => _siteCollectionSnapshotPath.Administrator.GetZipArchiveEnumerable(_zipCreationPolicy, Administrator.ConvertFromCsv);

        public IEnumerable<SPGroup> GetGroupProvider()
            => _siteCollectionSnapshotPath.SPGroup.GetZipArchiveEnumerable(_zipCreationPolicy, SPGroup.ConvertFromCsv);

        public IEnumerable<SPObject> GetObjectProvider()
            => _siteCollectionSnapshotPath.SPObject.GetZipArchiveEnumerable(_zipCreationPolicy, SPObject.ConvertFromCsv);

        public IEnumerable<PrincipalPermissions> GetPrincipalPermissionsProvider()
            => _siteCollectionSnapshotPath.PrincipalPermissions.GetZipArchiveEnumerable(_zipCreationPolicy, PrincipalPermissions.ConvertFromCsv);

        /// <summary>
        /// Uses the same integer parsing rule as the empty group ids.
        /// </summary>
        public IEnumerable<int> GetAnonymousSharedSitesProvider()
            => _siteCollectionSnapshotPath.AnonymousSharedSites.GetZipArchiveEnumerable(_zipCreationPolicy, int.Parse);

        public IEnumerable<int> GetEveryoneSharedObjectsProvider()
            => _siteCollectionSnapshotPath.EveryoneSharedObjects.GetZipArchiveEnumerable(_zipCreationPolicy, int.Parse);
    }
}
