/*
 * Builds, for each kind of site-collection snapshot record, a disposable consumer. The shared
 * Helper.GetDisposableConsumer makes each one from one path property of the SiteCollectionPath and
 * a function that turns one item into a string. Callers get one consumer per record type from the
 * Get methods. Each call makes a new consumer, and the only state they share is the path object
 * held since construction. The two metrics consumers differ from the rest by an extra wrapping
 * decorator.
 */
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.PathResolver;
using System;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
    internal class SiteCollectionWriter : ISiteCollectionWriter
    {
        private readonly SiteCollectionPath _scp;

        /// <summary>
        /// Rejects a null path with ArgumentNullException, so every Get method can read _scp
        /// properties without further checks.
        /// </summary>
        public SiteCollectionWriter(SiteCollectionPath scp)
        {
            if (scp == null)
            {
                throw new ArgumentNullException("\u0002?<H");
            }
            this._scp = scp;
        }

        /// <summary>
        /// Ids are formatted with int.ToString, so an id of 42 becomes the text "42"; the two other
        /// int consumers below use the same formatter.
        /// </summary>
        public IDisposableConsumer<int> GetEmptyGroupIdConsumer() { return Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumer<int>(this._scp.EmptyGroups, (int id) => { return id.ToString(); }); }

        /// <summary>
        /// Entity consumers pass the type's static ConvertToCsv method group as the formatter,
        /// paired with the path property named after the same type.
        /// </summary>
        public IDisposableConsumer<SPUser> GetUserConsumer() { return Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumer<SPUser>(this._scp.SPUser, SPUser.ConvertToCsv); }

        public IDisposableConsumer<SPGroup> GetGroupConsumer() { return Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumer<SPGroup>(this._scp.SPGroup, SPGroup.ConvertToCsv); }

        public IDisposableConsumer<SPGroupMembership> GetGroupMembershipConsumer() { return Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumer<SPGroupMembership>(this._scp.SPGroupMembership, SPGroupMembership.ConvertToCsv); }

        public IDisposableConsumer<Administrator> GetAdministratorConsumer() { return Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumer<Administrator>(this._scp.Administrator, Administrator.ConvertToCsv); }

        public IDisposableConsumer<SPGroupPermission> GetGroupPermissionConsumer() { return Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumer<SPGroupPermission>(this._scp.SPGroupPermission, SPGroupPermission.ConvertToCsv); }

        public IDisposableConsumer<SPObject> GetObjectConsumer() { return Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumer<SPObject>(this._scp.SPObject, SPObject.ConvertToCsv); }

        public IDisposableConsumer<PrincipalPermissions> GetPrincipalPermissionConsumer() { return Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumer<PrincipalPermissions>(this._scp.PrincipalPermissions, PrincipalPermissions.ConvertToCsv); }

        /// <summary>
        /// Unlike the other consumers, the metrics consumers wrap the helper's result in
        /// DisposableConsumerPutLimitDecorator with the argument 1.
        /// </summary>
        public IDisposableConsumer<PreSiteCollectionMetrics> GetMetricsConsumer() { return new DisposableConsumerPutLimitDecorator<PreSiteCollectionMetrics>(Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumer<PreSiteCollectionMetrics>(this._scp.Metric, PreSiteCollectionMetrics.ConvertToCsv), 1); }

        public IDisposableConsumer<PostSiteCollectionMetrics> GetPostMetricsConsumer() { return new DisposableConsumerPutLimitDecorator<PostSiteCollectionMetrics>(Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumer<PostSiteCollectionMetrics>(this._scp.PostMetric, PostSiteCollectionMetrics.ConvertToCsv), 1); }

        public IDisposableConsumer<int> GetAnonymousSharedSitesConsumer() { return Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumer<int>(this._scp.AnonymousSharedSites, (int id) => { return id.ToString(); }); }

        public IDisposableConsumer<int> GetEveryoneSharedObjectsConsumer() { return Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumer<int>(this._scp.EveryoneSharedObjects, (int id) => id.ToString()); }
    }
}
