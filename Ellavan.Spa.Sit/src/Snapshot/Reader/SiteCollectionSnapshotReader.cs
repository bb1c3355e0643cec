/*
 * Turns a site collection snapshot, located through a SiteCollectionPath, into typed records.
 * SiteCollectionSnapshotReader maps each snapshot member of the path to a Helper.GetEnumerable
 * call, paired with a converter for each record such as a ConvertFromCsv method or int.Parse.
 * SiteCollectionSnapshotReaderImpersonationDecorator implements the same interface by delegating
 * every call to an inner reader. It then passes that result, together with the token creation
 * policy inherited from Impersonable, to Helper.Decorate.
 */
using Ellavan.Common.SitLib.Upload;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;
// (Ellavan.Spa.Common.Utils.Logging.Interfaces: Utils is a class here (Ellavan.Spa.Common); nothing of that namespace is used.)
using Ellavan.Spa.Sit.GroupMembers;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.PathResolver;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Sit.Snapshot.Reader
{
    /// <summary>
    /// Holds no state beyond the path, so each getter makes a new Helper.GetEnumerable call.
    /// Nothing is cached in this class between calls.
    /// </summary>
    internal class SiteCollectionSnapshotReader : ISiteCollectionSnapshotReader
    {
        private readonly SiteCollectionPath path;

        public SiteCollectionSnapshotReader(SiteCollectionPath path)
        {
            // Null is rejected here so every getter can use path without checking it.
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            this.path = path;
        }

        public IProvider<SiteCollectionMetrics> GetMetricProvider()
        {
            // The reads sit inside the lambda, so they run when ProviderFunction invokes it rather
            // than as a direct step of this method, and they repeat on each invocation.
            return new ProviderFunction<SiteCollectionMetrics>(() =>
            {
                // Only the first record of the pre and post metric sources is kept and extra rows
                // are ignored. An empty source gives the element type's default, which is passed
                // to SiteCollectionMetrics as is.
                var firstOrDefault = Helper.GetEnumerable(path.Metric, PreSiteCollectionMetrics.ConvertFromCsv).FirstOrDefault();
                return new SiteCollectionMetrics(firstOrDefault,
                    Helper.GetEnumerable(path.PostMetric, PostSiteCollectionMetrics.ConvertFromCsv).FirstOrDefault());
            });
        }

        public IEnumerable<int> GetEmptyGroupIdProvider()
        {
            // int.Parse throws FormatException on any entry that is not an integer: "12" gives 12,
            // but "12a" fails, so one bad line fails the read.
            return Helper.GetEnumerable(path.EmptyGroups, int.Parse);
        }

        public IEnumerable<SPUser> GetUserProvider()
        {
            return Helper.GetEnumerable(path.SPUser, SPUser.ConvertFromCsv);
        }

        public IEnumerable<SPGroupMembership> GetGroupMembershipProvider()
        {
            return Helper.GetEnumerable(path.SPGroupMembership, SPGroupMembership.ConvertFromCsv);
        }

        public IEnumerable<SPGroupPermission> GetGroupPermissionProvider()
        {
            return Helper.GetEnumerable(path.SPGroupPermission, SPGroupPermission.ConvertFromCsv);
        }

        public IEnumerable<Administrator> GetAdministratorProvider()
        {
            return Helper.GetEnumerable(path.Administrator, Administrator.ConvertFromCsv);
        }

        public IEnumerable<SPGroup> GetGroupProvider()
        {
            return Helper.GetEnumerable(path.SPGroup, SPGroup.ConvertFromCsv);
        }
        public IEnumerable<SPObject> GetObjectProvider()
        {
            return Helper.GetEnumerable(path.SPObject, SPObject.ConvertFromCsv);
        }

        public IEnumerable<PrincipalPermissions> GetPrincipalPermissionsProvider()
        {
            return Helper.GetEnumerable(path.PrincipalPermissions, PrincipalPermissions.ConvertFromCsv);
        }

        /// <summary>
        /// Parsed with int.Parse like the empty group ids, so the same FormatException rule
        /// applies.
        /// </summary>
        public IEnumerable<int> GetAnonymousSharedSitesProvider()
        {
            return Helper.GetEnumerable(path.AnonymousSharedSites, int.Parse);
        }

        public IEnumerable<int> GetEveryoneSharedObjectsProvider()
        {
            return Helper.GetEnumerable(path.EveryoneSharedObjects, int.Parse);
        }
    }

    /// <summary>
    /// Adds no parsing of its own. Each getter first calls the wrapped reader, then hands that
    /// result to Helper.Decorate along with tokenCreationPolicy from the Impersonable base.
    /// </summary>
    internal class SiteCollectionSnapshotReaderImpersonationDecorator : Impersonable, ISiteCollectionSnapshotReader
    {
        private readonly ISiteCollectionSnapshotReader reader;

        public SiteCollectionSnapshotReaderImpersonationDecorator(ISiteCollectionSnapshotReader reader, Ellavan.Common.Sit.CreationPolicy.ICreationPolicy<ImpersonationToken> creationPolicy)
           : base(creationPolicy)
        {
            // The stored reader is the value returned by Throw.IfNullElseReturn, which also
            // receives the parameter name.
            this.reader = Throw.IfNullElseReturn(reader, nameof(reader));
        }

        public IProvider<SiteCollectionMetrics> GetMetricProvider()
        {
            // The metric result is an IProvider rather than a sequence, so this Decorate call
            // takes and returns IProvider<SiteCollectionMetrics>.
            return Helper.Decorate(reader.GetMetricProvider(),tokenCreationPolicy);
        }

        public IEnumerable<int> GetEmptyGroupIdProvider()
        {
            return Helper.Decorate(reader.GetEmptyGroupIdProvider(), tokenCreationPolicy);
        }

        public IEnumerable<SPUser> GetUserProvider()
        {
            return Helper.Decorate(reader.GetUserProvider(), tokenCreationPolicy);
        }

        public IEnumerable<SPGroupMembership> GetGroupMembershipProvider()
        {
            return Helper.Decorate(reader.GetGroupMembershipProvider(), tokenCreationPolicy);
        }

        public IEnumerable<SPGroupPermission> GetGroupPermissionProvider()
        {
            return Helper.Decorate(reader.GetGroupPermissionProvider(), tokenCreationPolicy);
        }

        public IEnumerable<Administrator> GetAdministratorProvider()
        {
            return Helper.Decorate(reader.GetAdministratorProvider(), tokenCreationPolicy);
        }

        public IEnumerable<SPGroup> GetGroupProvider()
        {
            return Helper.Decorate(reader.GetGroupProvider(), tokenCreationPolicy);
        }

        public IEnumerable<SPObject> GetObjectProvider()
        {
            return Helper.Decorate(reader.GetObjectProvider(), tokenCreationPolicy);
        }

        public IEnumerable<PrincipalPermissions> GetPrincipalPermissionsProvider()
        {
            return Helper.Decorate(reader.GetPrincipalPermissionsProvider(), tokenCreationPolicy);
        }

        public IEnumerable<int> GetAnonymousSharedSitesProvider()
        {
            return Helper.Decorate(reader.GetAnonymousSharedSitesProvider(), tokenCreationPolicy);

        }
        /// <summary>
        /// Same pattern as the other getters: the inner reader is called when this method runs,
        /// before Decorate receives the policy.
        /// </summary>
        public IEnumerable<int> GetEveryoneSharedObjectsProvider()
        {
            return Helper.Decorate(reader.GetEveryoneSharedObjectsProvider(), tokenCreationPolicy);
        }
    }
}
