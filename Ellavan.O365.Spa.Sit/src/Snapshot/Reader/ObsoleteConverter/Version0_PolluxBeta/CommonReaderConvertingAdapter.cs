/*
 * Exposes an older-format snapshot's common data through the current common reader interface. Each
 * query does one of three things: it passes the wrapped obsolete reader's result straight through
 * (version and share-capable principal ids), runs that result through a converter fetched from the
 * converter provider at call time, or returns a fixed constant or an empty sequence. Beyond the
 * two injected references no state is kept, so the methods can be called in any order and
 * repeatedly.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_PolluxBeta
{
    using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CommonEntity = Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;

    internal class CommonReaderConvertingAdapter : ICommonReader
    {
        /// <summary>
        /// The wrapped obsolete reader is the source of every value that is not a constant or an
        /// empty sequence.
        /// </summary>
        private readonly Obsolete.Version0_PolluxBeta.Reader.ICommonReader bucket;
        /// <summary>
        /// Supplies one converter per entity kind; each getter is called afresh on every query
        /// rather than cached here.
        /// </summary>
        private readonly ICommonConverter commonConverters;
        public CommonReaderConvertingAdapter(Obsolete.Version0_PolluxBeta.Reader.ICommonReader commonReader, ICommonConverter commonConverter)
        {
            this.bucket = commonReader;
            this.commonConverters = commonConverter;
        }

        public CommonEntity.Tenant GetTenant() => this.commonConverters.GetTenantConverter().Convert(this.bucket.GetTenant());
        public Version GetVersion()
        {
            return this.bucket.GetVersion();
        }
        /// <summary>
        /// Metrics and snapshot info come from shared constants, not from the wrapped reader, so
        /// every adapted snapshot reports the same values.
        /// </summary>
        public CommonMetrics GetCommonMetrics()
        {
            return ObsoleteSnapshotConvertingConstants.Common.CommonMetrics;
        }
        public SnapshotInfo GetSnapshotInfo()
        {
            return ObsoleteSnapshotConvertingConstants.Common.SnapshotInfo;
        }
        /// <summary>
        /// The principal ids are returned exactly as the obsolete reader yields them, with no
        /// conversion step.
        /// </summary>
        public IEnumerable<int> GetPrincipalsCanShareUsers()
        {
            return this.bucket.GetPrincipalsCanShareUsers();
        }
        public IEnumerable<int> GetPrincipalsCanShareUsersAndAnonymous()
        {
            return this.bucket.GetPrincipalsCanShareUsersAndAnonymous();
        }
        public IEnumerable<CommonEntity.Level> GetLevels() => this.commonConverters.GetLevelsConverter().Convert(this.bucket.GetLevels());
        public IEnumerable<CommonEntity.Principal> GetPrincipals()
        {
            var commonConverter = this.commonConverters.GetPrincipalsConverter();
            return commonConverter.Convert(this.bucket.GetPrincipals());
        }

        public IEnumerable<CommonEntity.SiteCollection> GetSiteCollections() => this.commonConverters.GetSiteCollectionsConverter().Convert(this.bucket.GetSiteCollections());
        public IEnumerable<CommonEntity.PrincipalMembership> GetPrincipalMemberships() => this.commonConverters.GetPrincipalMembershipsConverter().Convert(this.bucket.GetPrincipalMemberships());
        public IEnumerable<CommonEntity.PrincipalToSourceRelation> GetPrincipalToSourceRelations() => this.commonConverters.GetPrincipalToSourceRelationsConverter().Convert(this.bucket.GetPrincipalToSourceRelations());
        public IEnumerable<CommonEntity.WindowsActiveDirectoryPrincipalSource> GetWindowsActiveDirectoryPrincipalSources() => this.commonConverters.GetWindowsActiveDirectoryPrincipalSourcesConverter().Convert(this.bucket.GetWindowsActiveDirectoryPrincipalSources());
        /// <summary>
        /// Used processors, sharing domain allow and block lists, and transit principals are never
        /// read from the wrapped reader; callers get an empty sequence, never null.
        /// </summary>
        public IEnumerable<CommonEntity.SnapshotProcessorInfo> GetUsedProcessors()
        {
            return Enumerable.Empty<CommonEntity.SnapshotProcessorInfo>();
        }
        public IEnumerable<string> GetSharingDomainAllowList()
        {
            return Enumerable.Empty<string>();
        }
        public IEnumerable<string> GetSharingDomainBlockList()
        {
            return Enumerable.Empty<string>();
        }
        public IEnumerable<CommonEntity.TransitPrincipal> GetTransitPrincipals()
        {
            return Enumerable.Empty<CommonEntity.TransitPrincipal>();
        }
    }
}
