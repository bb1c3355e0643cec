/*
 * Presents a snapshot stored in the older Version0_Maia format through the current
 * ICommonSnapshotReader contract. Each entity collection is taken from the wrapped old-format
 * reader and mapped item by item with the matching converter from the injected
 * ICommonSnapshotConverter. The farm is wrapped in a provider that reads and converts only when
 * Get is called. Version and metrics are not read from the old snapshot but come from fixed
 * constants. Collections are projected with LINQ Select, so conversion is deferred until
 * enumeration, and enumerating a result twice runs the converters twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_Maia
{
    internal class CommonSnapshotReaderConvertingAdapter : ICommonSnapshotReader
    {
        /// <summary>
        /// Both dependencies pass through Throw.IfNullElseReturn before being stored, so a missing
        /// reader or converter is dealt with when the adapter is built rather than at the first
        /// provider call.
        /// </summary>
        public CommonSnapshotReaderConvertingAdapter(Snapshot.Obsolete.Version0_Maia.Reader.ICommonSnapshotReader commonSnapshotReader, ICommonSnapshotConverter commonSnapshotConverter)
        {
            this.commonSnapshotReader = Throw.IfNullElseReturn(commonSnapshotReader, nameof(commonSnapshotReader));
            this.commonSnapshotConverter = Throw.IfNullElseReturn(commonSnapshotConverter, nameof(commonSnapshotConverter));
        }

        #region Delegating

        /// <summary>
        /// The old format carries no metrics of its own, so every adapted snapshot reports the same
        /// CommonMetrics value from ObsoleteSnapshotConvertingConstants.
        /// </summary>
        private CommonMetrics GetCommonMetrics()
        {
            return ObsoleteSnapshotConvertingConstants.Common.CommonMetrics;
        }

        /// <summary>
        /// Likewise the version is a fixed constant, not something read from the wrapped snapshot.
        /// </summary>
        private Version GetVersion()
        {
            return ObsoleteSnapshotConvertingConstants.Common.Version;
        }

        #endregion

        #region Converting

        public IProvider<Farm> GetFarmProvider()
        {
            // Nothing is read when the provider is created; on each Get call the farm converter
            // and the old farm provider are fetched again, so calling Get three times reads and
            // converts the farm three times.
            return new ProviderFunction<Farm>(() =>
            {
                var convertingFarmConverter = commonSnapshotConverter.GetFarmConverter();
                var providerFarm = commonSnapshotReader.GetFarmProvider().Get();

                return convertingFarmConverter.Convert(providerFarm);
            });
        }

        /// <summary>
        /// The method group is passed so the constant is looked up on each Get rather than captured
        /// once here.
        /// </summary>
        public IProvider<Version> GetVersionProvider()
        {
            return new ProviderFunction<Version>(GetVersion);
        }

        public IProvider<CommonMetrics> GetCommonMetricsProvider()
        {
            return new ProviderFunction<CommonMetrics>(GetCommonMetrics);
        }

        /// <summary>
        /// The old reader's GetLevelProvider is called immediately, but no level is converted until
        /// the result is enumerated, so converter failures show up in the caller's loop, not here.
        /// </summary>
        public IEnumerable<Level> GetLevelProvider()
        {
            var providerLevel = commonSnapshotReader.GetLevelProvider();

            // Select keeps source order and count: an empty source yields an empty sequence, and
            // duplicates in the source stay duplicated after conversion.
            return providerLevel.Select(x => ConvertLevel(x));
        }

        public IEnumerable<PermissionPolicy> GetPolicyProvider()
        {
            var providerPolicy = commonSnapshotReader.GetPolicyProvider();

            return providerPolicy.Select(x => ConvertPolicy(x));
        }

        public IEnumerable<Principal> GetPrincipalProvider()
        {
            var providerPrincipal = commonSnapshotReader.GetPrincipalProvider();

            return providerPrincipal.Select(x => ConvertPrincipal(x));
        }

        public IEnumerable<AlternateUrl> GetAlternateUrlProvider()
        {
            var providerAlternateUrl = commonSnapshotReader.GetAlternateUrlProvider();

            return providerAlternateUrl.Select(x => ConvertAlternateUrl(x));
        }

        public IEnumerable<WebApplication> GetWebApplicationProvider()
        {
            var providerWebApplication = commonSnapshotReader.GetWebApplicationProvider();

            return providerWebApplication.Select(x => ConvertWebApplication(x));
        }

        public IEnumerable<SiteCollection> GetSiteCollectionProvider()
        {
            var providerSiteCollection = commonSnapshotReader.GetSiteCollectionProvider();

            return providerSiteCollection.Select(x => ConvertSiteCollection(x));
        }

        public IEnumerable<Anonymous> GetAnonymousPolicyProvider()
        {
            var providerAnonymousPolicy = commonSnapshotReader.GetAnonymousPolicyProvider();

            return providerAnonymousPolicy.Select(x => ConvertAnonymousPolicy(x));
        }

        public IEnumerable<PrincipalPolicy> GetPrincipalPolicyProvider()
        {
            var providerPrincipalPolicy = commonSnapshotReader.GetPrincipalPolicyProvider();

            return providerPrincipalPolicy.Select(x => ConvertPrincipalPolicy(x));
        }

        /// <summary>
        /// Same deferred pattern as the other collections; only the source call and the converter
        /// differ.
        /// </summary>
        public IEnumerable<TransitPrincipal> GetTransitPrincipalProvider()
        {
            var providerPrincipalUser = commonSnapshotReader.GetTransitPrincipalProvider();

            return providerPrincipalUser.Select(x => ConvertTransitPrincipal(x));
        }

        public IEnumerable<WebApplicationZone> GetWebApplicationZoneProvider()
        {
            var providerWebApplicationZone = commonSnapshotReader.GetWebApplicationZoneProvider();

            return providerWebApplicationZone.Select(x => ConvertWebApplicationZone(x));
        }

        public IEnumerable<PrincipalMembership> GetPrincipalMembershipProvider()
        {
            var providerPrincipalMembership = commonSnapshotReader.GetPrincipalMembershipProvider();

            return providerPrincipalMembership.Select(x => ConvertPrincipalMembership(x));
        }

        public IEnumerable<PrincipalPolicyPermission> GetPrincipalPolicyPermissionProvider()
        {
            var providerPrincipalPolicyPermission = commonSnapshotReader.GetPrincipalPolicyPermissionProvider();

            // The last collection follows the same rule: one converted item per source item,
            // produced lazily.
            return providerPrincipalPolicyPermission.Select(x => ConvertPrincipalPolicyPermission(x));
        }

        #endregion

        #region Private

        /// <summary>
        /// The converter is requested from commonSnapshotConverter for every single item rather
        /// than once per collection, so a collection of 500 levels makes 500 GetLevelConverter
        /// calls; each helper below repeats this pattern for its own entity type.
        /// </summary>
        private Level ConvertLevel(Snapshot.Obsolete.Version0_Maia.Entity.Common.Level x)
        {
            return commonSnapshotConverter.GetLevelConverter().Convert(x);
        }

        private PermissionPolicy ConvertPolicy(Snapshot.Obsolete.Version0_Maia.Entity.Common.PermissionPolicy x)
        {
            return commonSnapshotConverter.GetPolicyConverter().Convert(x);
        }

        private Principal ConvertPrincipal(Snapshot.Obsolete.Version0_Maia.Entity.Common.Principal x)
        {
            return commonSnapshotConverter.GetPrincipalConverter().Convert(x);
        }

        private AlternateUrl ConvertAlternateUrl(Snapshot.Obsolete.Version0_Maia.Entity.Common.AlternateUrl x)
        {
            return commonSnapshotConverter.GetAlternateUrlConverter().Convert(x);
        }

        private WebApplication ConvertWebApplication(Snapshot.Obsolete.Version0_Maia.Entity.Common.WebApplication x)
        {
            return commonSnapshotConverter.GetWebApplicationConverter().Convert(x);
        }

        private SiteCollection ConvertSiteCollection(Snapshot.Obsolete.Version0_Maia.Entity.Common.SiteCollection x)
        {
            return commonSnapshotConverter.GetSiteCollectionConverter().Convert(x);
        }

        private Anonymous ConvertAnonymousPolicy(Snapshot.Obsolete.Version0_Maia.Entity.Common.Anonymous x)
        {
            return commonSnapshotConverter.GetAnonymousPolicyConverter().Convert(x);
        }

        private PrincipalPolicy ConvertPrincipalPolicy(Snapshot.Obsolete.Version0_Maia.Entity.Common.PrincipalPolicy x)
        {
            return commonSnapshotConverter.GetPrincipalPolicyConverter().Convert(x);
        }

        private TransitPrincipal ConvertTransitPrincipal(Snapshot.Obsolete.Version0_Maia.Entity.Common.TransitPrincipal x)
        {
            return commonSnapshotConverter.GetTransitPrincipalConverter().Convert(x);
        }

        private WebApplicationZone ConvertWebApplicationZone(Snapshot.Obsolete.Version0_Maia.Entity.Common.WebApplicationZone x)
        {
            return commonSnapshotConverter.GetWebApplicationZoneConverter().Convert(x);
        }

        private PrincipalMembership ConvertPrincipalMembership(Snapshot.Obsolete.Version0_Maia.Entity.Common.PrincipalMembership x)
        {
            return commonSnapshotConverter.GetPrincipalMembershipConverter().Convert(x);
        }

        private PrincipalPolicyPermission ConvertPrincipalPolicyPermission(Snapshot.Obsolete.Version0_Maia.Entity.Common.PrincipalPolicyPermission x)
        {
            return commonSnapshotConverter.GetPrincipalPolicyPermissionConverter().Convert(x);
        }

        #endregion


        /// <summary>
        /// Source of old-format entities; set only in the constructor, and every provider method
        /// reads from it.
        /// </summary>
        private readonly Snapshot.Obsolete.Version0_Maia.Reader.ICommonSnapshotReader commonSnapshotReader;
        /// <summary>
        /// Supplies one converter per entity type, each mapping an old Version0_Maia entity to its
        /// current counterpart.
        /// </summary>
        private readonly ICommonSnapshotConverter commonSnapshotConverter;
    }
}
