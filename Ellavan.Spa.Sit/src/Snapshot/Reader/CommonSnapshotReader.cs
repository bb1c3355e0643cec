/*
 * Reads the common snapshot data through the entries of a CommonPath. Each list getter hands one
 * CommonPath entry and a matching CSV converter to Helper.GetEnumerable and returns the records it
 * yields; transit principals also pass through a duplicate filter. Farm, version and common
 * metrics are single records, so their getters wrap a private method that takes the first
 * converted row into a provider instead of returning a sequence.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.PathResolver;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Sit.Snapshot.Reader
{
    internal class CommonSnapshotReader :
        ICommonSnapshotReader
    {
        private readonly CommonPath _commonPath;

        public CommonSnapshotReader(CommonPath commonPath)
        {
            // Rejected here so that every getter can use the path without its own null check.
            if (commonPath == null)
            {
                throw new ArgumentNullException(nameof(commonPath));
            }

            _commonPath = commonPath;
        }

        public IProvider<Farm> GetFarmProvider()
        {
            // The method group is handed over as a delegate, so this call itself reads nothing;
            // the read happens when the provider invokes it.
            return new ProviderFunction<Farm>(GetFarmOrThrowIfEmpty);
        }

        public IProvider<Version> GetVersionProvider()
        {
            return new ProviderFunction<Version>(GetVersionOrThrowIfEmpty);
        }

        public IProvider<CommonMetrics> GetCommonMetricsProvider()
        {
            return new ProviderFunction<CommonMetrics>(GetCommonMetricsOrThrowIfEmpty);
        }

        public IEnumerable<Level> GetLevelProvider()
        {
            // Level.ConvertFromCsv is the per-row converter; the same pattern repeats in every
            // list getter below, each with a different CommonPath entry and entity type.
            var rawItemEnumerable = Helper.GetEnumerable(
                _commonPath.Level,
                Level.ConvertFromCsv);
            return rawItemEnumerable;
        }

        public IEnumerable<PermissionPolicy> GetPolicyProvider()
        {
            var rawItemEnumerable = Helper.GetEnumerable(
                _commonPath.Policy,
                PermissionPolicy.ConvertFromCsv);
            return rawItemEnumerable;
        }

        public IEnumerable<PrincipalMembership> GetPrincipalMembershipProvider()
        {
            var rawItemEnumerable = Helper.GetEnumerable(
                _commonPath.PrincipalMembership,
                PrincipalMembership.ConvertFromCsv);
            return rawItemEnumerable;
        }

        public IEnumerable<AlternateUrl> GetAlternateUrlProvider()
        {
            var rawItemEnumerable = Helper.GetEnumerable(
                _commonPath.AlternateUrl,
                AlternateUrl.ConvertFromCsv);
            return rawItemEnumerable;
        }

        public IEnumerable<Anonymous> GetAnonymousPolicyProvider()
        {
            var rawItemEnumerable = Helper.GetEnumerable(
                _commonPath.AnonymousPolicy,
                Anonymous.ConvertFromCsv);
            return rawItemEnumerable;
        }

        public IEnumerable<PrincipalPolicy> GetPrincipalPolicyProvider()
        {
            var rawItemEnumerable = Helper.GetEnumerable(
                _commonPath.PrincipalPolicy,
                PrincipalPolicy.ConvertFromCsv);
            return rawItemEnumerable;
        }

        public IEnumerable<TransitPrincipal> GetTransitPrincipalProvider()
        {
            var principalEnumerable = Helper.GetEnumerable(
                _commonPath.TransitPrincipal,
                TransitPrincipal.ConvertFromCsv);
            // Distinct keeps the first record of each group the comparer treats as equal and drops
            // the rest, preserving the original order; it is deferred, so duplicates are removed
            // only as the caller enumerates. For example, rows A, B, A2 where A2 equals A give A,
            // B.
            var distinctpTransitPrincipalEnumerable = principalEnumerable
                .Distinct(new TransitPrincipalComparer());
            return distinctpTransitPrincipalEnumerable;
        }

        public IEnumerable<Principal> GetPrincipalProvider()
        {
            var principalEnumerable = Helper.GetEnumerable(
                _commonPath.Principal,
                Principal.ConvertFromCsv);
            return principalEnumerable;
        }

        public IEnumerable<SiteCollection> GetSiteCollectionProvider()
        {
            var scEnumerable = Helper.GetEnumerable(
                    _commonPath.SiteCollection,
                    SiteCollection.ConvertFromCsv);
            return scEnumerable;
        }

        public IEnumerable<WebApplication> GetWebApplicationProvider()
        {
            var waEnumerable = Helper.GetEnumerable(
                _commonPath.WebApplication,
                WebApplication.ConvertFromCsv);
            return waEnumerable;
        }

        public IEnumerable<WebApplicationZone> GetWebApplicationZoneProvider()
        {
            var waEnumerable = Helper.GetEnumerable(
                _commonPath.WebApplicationZone,
                WebApplicationZone.ConvertFromCsv);
            return waEnumerable;
        }

        public IEnumerable<PrincipalPolicyPermission> GetPrincipalPolicyPermissionProvider()
        {
            var itemEnumerable = Helper.GetEnumerable(
                _commonPath.PrincipalPolicyPermission,
                PrincipalPolicyPermission.ConvertFromCsv);
            return itemEnumerable;
        }

        private Farm GetFarmOrThrowIfEmpty()
        {
            // FirstOrDefault takes the first converted record and ignores any later ones; when the
            // source yields no rows the result is the type's default, null for a class, and that
            // is what the provider returns.
            var result = Helper.GetEnumerable(_commonPath.Farm, Farm.ConvertFromCsv).FirstOrDefault();
            return result;
        }

        private Version GetVersionOrThrowIfEmpty()
        {
            // Same single-record read, but CsvConverter.ToVersion builds the Version from the row;
            // an empty source gives null.
            var result = Helper.GetEnumerable(_commonPath.Version, CsvConverter.ToVersion).FirstOrDefault();
            return result;
        }

        private CommonMetrics GetCommonMetricsOrThrowIfEmpty()
        {
            // Single-record read of the common metrics; only the first row counts.
            var result = Helper.GetEnumerable(_commonPath.CommonMetrics, CommonMetrics.ConvertFromCsv).FirstOrDefault();
            return result;
        }
    }
}
