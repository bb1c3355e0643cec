/*
 * Builds the risk experts for site collections in a snapshot. The public methods look up site
 * collections and the tenant through the common snapshot reader. The private overload then reads
 * tenant and site collection domain lists and combines them with tenant and site flags into a
 * SiteCollectionExpertSettings. It hands that to the cached expert lookup. Because the cache is
 * keyed by those settings, site collections with equal settings receive the very same expert
 * instances, and the cache lives as long as the factory.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ellavan.O365.Spa.Core;
    using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
    using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
    using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert.RiskSettings;
    using Ellavan.O365.Spa.Sit.Snapshot.Reader;

    internal class SnapshotRiskExpertFactory : IRiskExpertFactory
    {
        private readonly ISnapshotReader snapshotReader;

        /// <summary>
        /// Filled by GetSiteCollectionExperts(SiteCollectionExpertSettings) and never cleared. Its
        /// keys depend on the value equality of the settings types.
        /// </summary>
        protected readonly Dictionary<SiteCollectionExpertSettings, IEnumerable<IRiskExpert>> expertsCache;

        public SnapshotRiskExpertFactory(ISnapshotReader snapshotReader)
        {
            this.snapshotReader = snapshotReader ?? throw new ArgumentNullException(nameof(snapshotReader));
            this.expertsCache = new Dictionary<SiteCollectionExpertSettings, IEnumerable<IRiskExpert>>();
        }

        public IEnumerable<IRiskExpert> GetSiteCollectionExperts(int siteCollectionId)
        {
            var commonSnapshotReader = this.snapshotReader.GetCommonSnapshotReader();
            // An id with no matching site collection leads to the ArgumentException below instead
            // of a null result.
            var siteCollection = commonSnapshotReader.GetSiteCollections().FirstOrDefault(sc => sc.Id == siteCollectionId);
            if (siteCollection == null)
            {
                throw new ArgumentException("SiteCollection with id = {siteCollectionId} not found.");
            }

            return this.GetSiteCollectionExperts(siteCollection, commonSnapshotReader.GetTenant(), commonSnapshotReader);
        }

        public IRiskExpert GetSiteCollectionExpertsCompositor(int siteCollectionId)
        {
            var siteCollectionExperts = this.GetSiteCollectionExperts(siteCollectionId);
            return new RiskExpertCompositor(siteCollectionExperts);
        }

        public IRiskExpert GetCommonExpertsCompositor()
        {
            var experts = this.GetAllSiteCollectionsExperts();
            return new RiskExpertCompositor(experts);
        }

        /// <summary>
        /// Collects experts for all site collections in the reader's order. Site collections that
        /// share settings add the same cached experts again, so the result can hold duplicates by
        /// reference.
        /// </summary>
        public IEnumerable<IRiskExpert> GetAllSiteCollectionsExperts()
        {
            var expertsSiteCollection = new List<IRiskExpert>();

            var commonSnapshotReader = this.snapshotReader.GetCommonSnapshotReader();

            var siteCollections = commonSnapshotReader.GetSiteCollections();
            var tenant = commonSnapshotReader.GetTenant();

            foreach (var siteCollection in siteCollections)
            {
                var siteCollectionExperts = this.GetSiteCollectionExperts(siteCollection, tenant, commonSnapshotReader);
                expertsSiteCollection.AddRange(siteCollectionExperts);
            }

            return expertsSiteCollection;
        }

        private IEnumerable<IRiskExpert> GetSiteCollectionExperts(SiteCollection siteCollection, Tenant tenant, ICommonReader commonReader)
        {
            var siteCollectionReader = this.snapshotReader.GetSiteCollectionSnapshotReader(siteCollection.Id);

            // Tenant domain lists are read again for each site collection, since this overload is
            // called once per site collection in the loop above.
            var tenantSharingDomainLists = this.CreateTenantSharingDomainLists(tenant, commonReader);
            var siteCollectionSharingDomainLists = this.CreateSiteCollectionSharingDomainLists(siteCollection, siteCollectionReader);
            var siteCollectionExpertSettings = this.CreateSiteCollectionExpertSettings(tenant, siteCollection, tenantSharingDomainLists, siteCollectionSharingDomainLists);

            return this.GetSiteCollectionExperts(siteCollectionExpertSettings);
        }

        private SiteCollectionExpertSettings CreateSiteCollectionExpertSettings(
            Tenant tenant,
            SiteCollection siteCollection,
            SharingDomainLists tenantSharingDomainLists,
            SharingDomainLists siteCollectionSharingDomainLists)
        {
            var commonRiskSettings = new CommonRiskSettings(tenant.AllowGuestsToAccessO365GroupContent, siteCollection.LockStatus);
            // RiskExpertHelper merges the tenant and site collection capabilities into the
            // effective level. All three sharing flags below come from that one value.
            var effectiveSharingCapabilities = RiskExpertHelper.GetEffectiveSharingCapabilities(tenant.SharingCapabilities, siteCollection.SharingCapabilities);
            var siteCollectionCapabilities = effectiveSharingCapabilities;
            var anonymousExpertRiskSettings = new AnonymousUserExpertRiskSettings(RiskExpertHelper.IsAllowAnonymousSharing(siteCollectionCapabilities));
            // Arguments follow the constructor's order, with the any-external flag before the
            // existing-only flag.
            var externalPrincipalRiskSettings = new ExternalUserExpertRiskSettings(
                tenant.ShowEveryoneClaim,
                tenant.ShowAllUsersClaim,
                RiskExpertHelper.IsAnyExternalSharing(siteCollectionCapabilities),
                RiskExpertHelper.IsOnlyExistingExternalSharing(siteCollectionCapabilities),
                tenantSharingDomainLists,
                siteCollectionSharingDomainLists);
            return new SiteCollectionExpertSettings(commonRiskSettings, anonymousExpertRiskSettings, externalPrincipalRiskSettings);
        }

        /// <summary>
        /// Protected and virtual so a subclass can supply different experts. A hit returns the
        /// cached list, and a miss builds, stores and returns a new one, so the Add below never
        /// meets an existing key.
        /// </summary>
        protected virtual IEnumerable<IRiskExpert> GetSiteCollectionExperts(SiteCollectionExpertSettings siteCollectionExpertSettings)
        {
            if (this.expertsCache.ContainsKey(siteCollectionExpertSettings))
            {
                return this.expertsCache[siteCollectionExpertSettings];
            }

            List<IRiskExpert> experts;

            // The Teams build gets one combined expert for external and anonymous sharing, while
            // other builds get four separate experts.
            if (ProductInfo.isForTeams)
            {
                experts = new List<IRiskExpert>()
                {
                    new TeamsFilesSharedWithAnonymousAndExternalUsersRiskExpert(siteCollectionExpertSettings),
                };
            }
            else
            {
                experts = new List<IRiskExpert>()
                {
                    new FilesSharedWithExternalUsersRiskExpert(siteCollectionExpertSettings),
                    new FilesSharedWithAnonymousUsersRiskExpert(siteCollectionExpertSettings),
                    new FilesEditOrRemovePermissionForExternalAndAnonymousUsersRiskExpert(siteCollectionExpertSettings),
                    new FilesAndListItemsWithEveryoneAccessRiskExpert(siteCollectionExpertSettings),
                };
            }

            this.expertsCache.Add(siteCollectionExpertSettings, experts);

            return experts;
        }

        private SharingDomainLists CreateSiteCollectionSharingDomainLists(SiteCollection siteCollection, ISiteCollectionReader siteCollectionReader)
        {
            // The mode comes from the site collection entity and the two lists from that site
            // collection's own snapshot reader.
            return new SharingDomainLists(siteCollection.SharingDomainRestrictionMode, siteCollectionReader.GetSharingDomainAllowList(), siteCollectionReader.GetSharingDomainBlockList());
        }

        private SharingDomainLists CreateTenantSharingDomainLists(Tenant tenant, ICommonReader commonReader)
        {
            // Same construction at tenant level, using the common reader's lists.
            return new SharingDomainLists(tenant.SharingDomainRestrictionMode, commonReader.GetSharingDomainAllowList(), commonReader.GetSharingDomainBlockList());
        }
    }
}
