/*
 * Reads one site collection's snapshot from the files named by a SiteCollectionPath, turning each
 * file's lines into entities through a parse function handed to GetEnumerable. Metric data is
 * merged from two files into a single SiteCollectionMetrics, while every other getter returns its
 * parsed sequence directly. The only state is the path fixed at construction, so the getters can
 * be called in any order and any number of times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader
{
    internal class SiteCollectionSnapshotReader : ISiteCollectionSnapshotReader
    {
        /// <summary>
        /// Source of every file location; each getter reads from its own member of this path.
        /// </summary>
        private readonly SiteCollectionPath siteCollectionPath;

        public SiteCollectionSnapshotReader(SiteCollectionPath siteCollectionPath)
        {
            // Failing here keeps every getter from hitting a null path later.
            if (siteCollectionPath == null)
            {
                throw new ArgumentNullException(nameof(siteCollectionPath));
            }

            this.siteCollectionPath = siteCollectionPath;
        }

        /// <summary>
        /// Nothing is read when this method runs; the lambda calls GetEnumerable on both metric
        /// files each time the provider's function is invoked.
        /// </summary>
        public IProvider<SiteCollectionMetrics> GetMetricProvider()
            => new ProviderFunction<SiteCollectionMetrics>(
                () =>
                {
                    // Only the first row of the metric file is used; an empty file yields null for
                    // this half.
                    PreSiteCollectionMetrics preMetrics = siteCollectionPath.Metric.GetEnumerable(PreSiteCollectionMetrics.ConvertFromCsv).FirstOrDefault();
                    // Either half may be null when its file has no rows, and it is passed to the
                    // SiteCollectionMetrics constructor unchanged.
                    return new SiteCollectionMetrics(preMetrics, siteCollectionPath.PostMetric.GetEnumerable(PostSiteCollectionMetrics.ConvertFromCsv).FirstOrDefault());
                });

        /// <summary>
        /// Each line must be a plain integer, since int.Parse throws FormatException on anything
        /// else.
        /// </summary>
        public IEnumerable<int> GetEmptyGroupIdProvider()
            => siteCollectionPath.EmptyGroups.GetEnumerable(int.Parse);

        public IEnumerable<SPUser> GetUserProvider()
            => siteCollectionPath.SPUser.GetEnumerable(SPUser.ConvertFromCsv);

        public IEnumerable<SPGroupMembership> GetGroupMembershipProvider()
            => siteCollectionPath.SPGroupMembership.GetEnumerable(SPGroupMembership.ConvertFromCsv);

        public IEnumerable<SPGroupPermission> GetGroupPermissionProvider()
            => siteCollectionPath.SPGroupPermission.GetEnumerable(SPGroupPermission.ConvertFromCsv);

        public IEnumerable<Administrator> GetAdministratorProvider()
            => siteCollectionPath.Administrator.GetEnumerable(Administrator.ConvertFromCsv);

        public IEnumerable<SPGroup> GetGroupProvider()
            => siteCollectionPath.SPGroup.GetEnumerable(SPGroup.ConvertFromCsv);

        public IEnumerable<SPObject> GetObjectProvider()
            => siteCollectionPath.SPObject.GetEnumerable(SPObject.ConvertFromCsv);

        public IEnumerable<PrincipalPermissions> GetPrincipalPermissionsProvider()
            => siteCollectionPath.PrincipalPermissions.GetEnumerable(PrincipalPermissions.ConvertFromCsv);

        /// <summary>
        /// Parsed with int.Parse like the empty group IDs, so a non-integer line throws
        /// FormatException.
        /// </summary>
        public IEnumerable<int> GetAnonymousSharedSitesProvider()
            => siteCollectionPath.AnonymousSharedSites.GetEnumerable(int.Parse);

        public IEnumerable<int> GetEveryoneSharedObjectsProvider()
            => siteCollectionPath.EveryoneSharedObjects.GetEnumerable(int.Parse);
    }
}
