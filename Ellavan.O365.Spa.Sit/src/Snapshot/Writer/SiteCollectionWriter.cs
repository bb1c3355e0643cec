/*
 * Routes each kind of site collection snapshot record to its own location in SiteCollectionPath.
 * Each getter first checks that the writer is not disposed, then asks the shared Helper for a
 * disposable consumer bound to that path. Entity types use their own ConvertToCsv and Header,
 * while the int and string lists get a ToString formatter and no header. Metrics differ:
 * SetMetrics writes one record through a short-lived consumer and may run only once. The two flags
 * are the only mutable state, and once Dispose sets isDisposed every public method throws
 * ObjectDisposedException.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    internal class SiteCollectionWriter : ISiteCollectionWriter, IDisposable
    {
        private readonly SiteCollectionPath siteCollectionPath;
        private bool isDisposed = false;
        /// <summary>
        /// Guards the one-shot rule for SetMetrics; it is set whether the write succeeded or threw.
        /// </summary>
        private bool isMetricsSet = false;

        public SiteCollectionWriter(SiteCollectionPath siteCollectionPath)
        {
            this.siteCollectionPath = Throw.IfNullElseReturn(siteCollectionPath, nameof(siteCollectionPath));
        }

        public void SetMetrics(SiteCollectionMetrics metrics)
        {
            // The disposed check runs before the metrics check, so a disposed writer reports
            // ObjectDisposedException even if metrics were already set.
            CheckDisposed();
            CheckMetricsNotSet();
            try
            {
                SetMetircsInternal(metrics);
            }
            finally
            {
                // Setting the flag in finally means a failed write still counts as the one
                // attempt, so a retry throws InvalidOperationException instead of writing again.
                this.isMetricsSet = true;
            }
        }

        public IDisposableConsumer<int> GetAdministratorsConsumer()
        {
            CheckDisposed();

            var path = this.siteCollectionPath.Administrators;

            // Administrator ids are written as their plain decimal text, with no header, unlike
            // the entity consumers below.
            return Ellavan.Spa.Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumer<int>(path, x => x.ToString());
        }

        public IDisposableConsumer<string> GetSharingDomainAllowListConsumer()
        {
            CheckDisposed();

            var path = this.siteCollectionPath.SharingDomainAllowList;

            return Ellavan.Spa.Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumer<string>(path, x => x.ToString());
        }

        public IDisposableConsumer<string> GetSharingDomainBlockListConsumer()
        {
            CheckDisposed();

            var path = this.siteCollectionPath.SharingDomainBlockList;

            return Ellavan.Spa.Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumer<string>(path, x => x.ToString());
        }
        /// <summary>
        /// Each entity getter returns a new consumer on every call and gives the caller ownership,
        /// so the caller must dispose it; Dispose on this writer does not reach consumers already
        /// handed out.
        /// </summary>
        public IDisposableConsumer<PrincipalPermission> GetPrincipalPermissionConsumer()
        {
            CheckDisposed();

            return Ellavan.Spa.Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumerWithHeader<PrincipalPermission>(
                this.siteCollectionPath.PrincipalPermission,
                PrincipalPermission.ConvertToCsv,
                PrincipalPermission.Header);
        }

        public IDisposableConsumer<SpoGroupMembership> GetSpoGroupMembershipConsumer()
        {
            CheckDisposed();

            return Ellavan.Spa.Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumerWithHeader<SpoGroupMembership>(
                this.siteCollectionPath.SpoGroupMembership,
                SpoGroupMembership.ConvertToCsv,
                SpoGroupMembership.Header);
        }

        public IDisposableConsumer<SpoGroupPermission> GetSpoGroupPermissionConsumer()
        {
            CheckDisposed();

            return Ellavan.Spa.Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumerWithHeader<SpoGroupPermission>(
                this.siteCollectionPath.SpoGroupPermission,
                SpoGroupPermission.ConvertToCsv,
                SpoGroupPermission.Header);
        }

        public IDisposableConsumer<SpoGroup> GetSpoGroupsConsumer()
        {
            CheckDisposed();

            var spoGropConsumer = Ellavan.Spa.Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumerWithHeader<SpoGroup>(
                this.siteCollectionPath.SpoGroup,
                SpoGroup.ConvertToCsv,
                SpoGroup.Header);

            // Callers receive the Filter.SpoGroupDistinctFilter wrapper rather than the raw
            // consumer, so every SpoGroup passes through it before reaching the Helper consumer it
            // wraps.
            return new Filter.SpoGroupDistinctFilter(spoGropConsumer);
        }

        public IDisposableConsumer<SpoObject> GetSpoObjectConsumer()
        {
            CheckDisposed();

            return Ellavan.Spa.Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumerWithHeader<SpoObject>(
                this.siteCollectionPath.SpoObject,
                SpoObject.ConvertToCsv,
                SpoObject.Header);
        }

        public IDisposableConsumer<ObjectsSubtreeInfo> GetObjectsSubtreeInfoConsumer()
        {
            CheckDisposed();

            return Ellavan.Spa.Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumerWithHeader<ObjectsSubtreeInfo>(
                this.siteCollectionPath.ObjectsSubtreeInfo,
                ObjectsSubtreeInfo.ConvertToCsv,
                ObjectsSubtreeInfo.Header);
        }

        public IDisposableConsumer<EffectivePrincipalPermission> GetEffectivePrincipalPermissionsConsumer()
        {
            CheckDisposed();

            return Ellavan.Spa.Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumerWithHeader<EffectivePrincipalPermission>(
                this.siteCollectionPath.EffectivePricncipalPermission,
                EffectivePrincipalPermission.ConvertToCsv,
                EffectivePrincipalPermission.Header);
        }

        public IDisposableConsumer<SharingLink> GetSharingLinkConsumer()
        {
            CheckDisposed();

            return Ellavan.Spa.Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumerWithHeader<SharingLink>(
                this.siteCollectionPath.SharingLink,
                SharingLink.ConvertToCsv,
                SharingLink.Header);
        }

        public IDisposableConsumer<SharingLinkMembership> GetSharingLinkMembershipConsumer()
        {
            CheckDisposed();

            return Ellavan.Spa.Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumerWithHeader<SharingLinkMembership>(
                this.siteCollectionPath.SharingLinkMembership,
                SharingLinkMembership.ConvertToCsv,
                SharingLinkMembership.Header);
        }

        public void Dispose()
        {
            // Only flips the flag; nothing opened by this class stays open past its own method,
            // and consumers from the getters are left to their callers.
            this.isDisposed = true;
        }

        private void SetMetircsInternal(SiteCollectionMetrics metrics)
        {
            // The consumer is disposed as soon as the single record is put, before SetMetrics
            // returns.
            using (var consumer = Ellavan.Spa.Common.Sit.Snapshot.Writer.Helper.GetDisposableConsumerWithHeader<SiteCollectionMetrics>(
                this.siteCollectionPath.Metrics,
                SiteCollectionMetrics.ConvertToCsv,
                SiteCollectionMetrics.Header))
            {
                consumer.Put(metrics);
            }
        }

        private void CheckDisposed()
        {
            if (this.isDisposed)
                throw new ObjectDisposedException(null);
        }

        private void CheckMetricsNotSet()
        {
            if (this.isMetricsSet)
                throw new InvalidOperationException(nameof(this.isMetricsSet));
        }
    }
}
