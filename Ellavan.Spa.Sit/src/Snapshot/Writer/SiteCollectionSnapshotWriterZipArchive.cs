/*
 * Hands out one consumer per snapshot dataset of a site collection. Each getter reads that
 * dataset's entry name from the SiteCollectionPath and passes it to
 * Helper.GetZipArchiveDisposableConsumer, together with the shared stream creation policy and a
 * function that turns one item into text. The class keeps no state but those two fields, so the
 * getters can be called in any order. The results are IDisposableConsumer instances, which leaves
 * disposing them to the caller.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.PathResolver;
using System.IO;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
    internal class SiteCollectionSnapshotWriterZipArchive : ISiteCollectionWriter
    {
        private SiteCollectionPath _path;
        /// <summary>
        /// Shared by every getter and handed to Helper unchanged. Each getter supplies its own
        /// entry name alongside it.
        /// </summary>
        private IContextCreationPolicy<Stream, string> _contextCreationPolicy;

        /// <summary>
        /// Both arguments are null-checked here through IfNullElseReturn, so the getters use the
        /// fields without further checks.
        /// </summary>
        public SiteCollectionSnapshotWriterZipArchive(SiteCollectionPath path, IContextCreationPolicy<Stream, string> contextCreationPolicy)
        {
            _path = path.IfNullElseReturn(nameof(path));
            _contextCreationPolicy = contextCreationPolicy.IfNullElseReturn(nameof(contextCreationPolicy));
        }

        public IDisposableConsumer<int> GetEmptyGroupIdConsumer()
        {
            string fullName = _path.EmptyGroups;

            // Integer ids are written with ToString, so 42 becomes "42".
            return Helper.GetZipArchiveDisposableConsumer<int>(fullName, _contextCreationPolicy, number => number.ToString());
        }
        public IDisposableConsumer<SPUser> GetUserConsumer()
        {
            string fullName = _path.SPUser;

            // Each entity type supplies its own static ConvertToCsv as the item-to-text converter,
            // so the text of its rows comes from that type.
            return Helper.GetZipArchiveDisposableConsumer<SPUser>(fullName, _contextCreationPolicy, SPUser.ConvertToCsv);
        }

        public IDisposableConsumer<SPGroup> GetGroupConsumer()
        {
            string fullName = _path.SPGroup;

            return Helper.GetZipArchiveDisposableConsumer<SPGroup>(fullName, _contextCreationPolicy, SPGroup.ConvertToCsv);
        }

        public IDisposableConsumer<SPObject> GetObjectConsumer()
        {
            string fullName = _path.SPObject;

            return Helper.GetZipArchiveDisposableConsumer<SPObject>(fullName, _contextCreationPolicy, SPObject.ConvertToCsv);
        }

        public IDisposableConsumer<Administrator> GetAdministratorConsumer()
        {
            string fullName = _path.Administrator;

            return Helper.GetZipArchiveDisposableConsumer<Administrator>(fullName, _contextCreationPolicy, Administrator.ConvertToCsv);
        }

        public IDisposableConsumer<SPGroupPermission> GetGroupPermissionConsumer()
        {
            string fullName = _path.SPGroupPermission;

            return Helper.GetZipArchiveDisposableConsumer<SPGroupPermission>(fullName, _contextCreationPolicy, SPGroupPermission.ConvertToCsv);
        }

        public IDisposableConsumer<SPGroupMembership> GetGroupMembershipConsumer()
        {
            string fullName = _path.SPGroupMembership;

            return Helper.GetZipArchiveDisposableConsumer<SPGroupMembership>(fullName, _contextCreationPolicy, SPGroupMembership.ConvertToCsv);
        }

        public IDisposableConsumer<PrincipalPermissions> GetPrincipalPermissionConsumer()
        {
            string fullName = _path.PrincipalPermissions;

            return Helper.GetZipArchiveDisposableConsumer<PrincipalPermissions>(fullName, _contextCreationPolicy, PrincipalPermissions.ConvertToCsv);
        }
        /// <summary>
        /// Pre metrics go to the Metric entry, while post metrics go to PostMetric. The two kinds
        /// are therefore kept in separate entries with separate converters.
        /// </summary>
        public IDisposableConsumer<PreSiteCollectionMetrics> GetMetricsConsumer()
        {
            string metric = _path.Metric;

            return Helper.GetZipArchiveDisposableConsumer<PreSiteCollectionMetrics>(metric, _contextCreationPolicy, PreSiteCollectionMetrics.ConvertToCsv);
        }

        public IDisposableConsumer<PostSiteCollectionMetrics> GetPostMetricsConsumer()
        {
            string fullName = _path.PostMetric;

            return Helper.GetZipArchiveDisposableConsumer<PostSiteCollectionMetrics>(fullName, _contextCreationPolicy, PostSiteCollectionMetrics.ConvertToCsv);
        }

        /// <summary>
        /// Uses the same integer-to-text conversion as GetEmptyGroupIdConsumer but writes to the
        /// AnonymousSharedSites entry.
        /// </summary>
        public IDisposableConsumer<int> GetAnonymousSharedSitesConsumer()
        {
            string fullName = _path.AnonymousSharedSites;

            return Helper.GetZipArchiveDisposableConsumer<int>(fullName, _contextCreationPolicy, number => number.ToString());
        }

        /// <summary>
        /// Like the other integer getters, this one differs only in its entry name,
        /// EveryoneSharedObjects.
        /// </summary>
        public IDisposableConsumer<int> GetEveryoneSharedObjectsConsumer()
        {
            string fullName = _path.EveryoneSharedObjects;

            return Helper.GetZipArchiveDisposableConsumer<int>(fullName, _contextCreationPolicy, number => number.ToString());
        }
    }
}
