/*
 * Reads one site collection's snapshot out of zip archives. Every getter pairs an archive location
 * from the SiteCollectionPath with the shared context creation policy and a converter that turns
 * one text record into an entity, then hands all three to GetZipArchiveEnumerable. The integer
 * getters use int.Parse as that converter, so each of their records must be a plain integer. The
 * metric getter differs: it combines the first record of a pre-metric and a post-metric archive
 * through MetricConverter. Both fields are set once in the constructor and shared by every getter.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;
using Ellavan.Spa.Sit.MetricCalculator;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.PathResolver;
using static Ellavan.Spa.Common.Sit.Snapshot.Reader.Helper;

namespace Ellavan.Spa.Sit.Snapshot.Reader
{
    /// <summary>
    /// Snapshot reader for the <see cref="SiteCollectionSnapshot"/> that reads the data from zip archives.
    /// </summary>
    internal class SiteCollectionSnapshotReaderZipArchive : ISiteCollectionSnapshotReader
    {
        /// <summary>
        /// Supplies the archive location for each kind of record; every getter reads a different
        /// property of it.
        /// </summary>
        private readonly SiteCollectionPath _siteCollectionPath;
        private readonly IContextCreationPolicy<System.IO.StreamReader, string> _contextCreationPolicy;

        public SiteCollectionSnapshotReaderZipArchive(SiteCollectionPath siteCollectionResolver,
            IContextCreationPolicy<System.IO.StreamReader, string> contextCreationPolicy)
        {
            // Both arguments are rejected when null, so the getters can use the fields without
            // further checks.
            _siteCollectionPath = Throw.IfNullElseReturn(siteCollectionResolver, nameof(siteCollectionResolver));
            _contextCreationPolicy = Throw.IfNullElseReturn(contextCreationPolicy, nameof(contextCreationPolicy));
        }

        #region ISiteCollectionSnapshotReader Members

        public IProvider<SiteCollectionMetrics> GetMetricProvider()
        {
            // The two archive reads sit inside the lambda given to ProviderFunction instead of
            // running here. FirstOrDefault keeps only the first parsed record of each archive, and
            // an archive with no records passes the default value of its type to MetricConverter.
            return
                new ProviderFunction<SiteCollectionMetrics>(
                    () => MetricConverter.GetSiteCollectionMetrics(
                            GetZipArchiveEnumerable(_siteCollectionPath.Metric, _contextCreationPolicy, PreSiteCollectionMetrics.ConvertFromCsv).FirstOrDefault(),
                            GetZipArchiveEnumerable(_siteCollectionPath.PostMetric, _contextCreationPolicy, PostSiteCollectionMetrics.ConvertFromCsv).FirstOrDefault()));
        }

        public IEnumerable<int> GetEmptyGroupIdProvider()
        {
            // int.Parse throws on a record that is not an integer, for example an empty line, at
            // the point that record is reached.
            return GetZipArchiveEnumerable(_siteCollectionPath.EmptyGroups, _contextCreationPolicy, int.Parse);
        }

        public IEnumerable<SPUser> GetUserProvider()
        {
            return GetZipArchiveEnumerable(_siteCollectionPath.SPUser, _contextCreationPolicy, SPUser.ConvertFromCsv);
        }

        public IEnumerable<SPGroupMembership> GetGroupMembershipProvider()
        {
            return GetZipArchiveEnumerable(_siteCollectionPath.SPGroupMembership,
                _contextCreationPolicy, SPGroupMembership.ConvertFromCsv);
        }

        public IEnumerable<SPGroupPermission> GetGroupPermissionProvider()
        {
            return GetZipArchiveEnumerable(_siteCollectionPath.SPGroupPermission,
                _contextCreationPolicy, SPGroupPermission.ConvertFromCsv);
        }

        public IEnumerable<Administrator> GetAdministratorProvider()
        {
            return GetZipArchiveEnumerable(_siteCollectionPath.Administrator,
                _contextCreationPolicy, Administrator.ConvertFromCsv);
        }

        public IEnumerable<SPGroup> GetGroupProvider()
        {
            return GetZipArchiveEnumerable(_siteCollectionPath.SPGroup, _contextCreationPolicy,
                SPGroup.ConvertFromCsv);
        }

        public IEnumerable<SPObject> GetObjectProvider()
        {
            return GetZipArchiveEnumerable(_siteCollectionPath.SPObject,
                _contextCreationPolicy, SPObject.ConvertFromCsv);
        }

        public IEnumerable<PrincipalPermissions> GetPrincipalPermissionsProvider()
        {
            return GetZipArchiveEnumerable(_siteCollectionPath.PrincipalPermissions,
                _contextCreationPolicy, PrincipalPermissions.ConvertFromCsv);
        }

        public IEnumerable<int> GetAnonymousSharedSitesProvider()
        {
            return GetZipArchiveEnumerable(_siteCollectionPath.AnonymousSharedSites,
                _contextCreationPolicy, int.Parse);
        }

        public IEnumerable<int> GetEveryoneSharedObjectsProvider()
        {
            return GetZipArchiveEnumerable(_siteCollectionPath.EveryoneSharedObjects,
                _contextCreationPolicy, int.Parse);
        }

        #endregion
    }
}
