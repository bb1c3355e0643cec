/*
 * Reads the common part of a snapshot from the sources named in a CommonPath, turning each CSV
 * source into entity objects with a per-type parser. Farm, version and common metrics are
 * single-record sources: each is exposed by passing a private method to ProviderFunction, and that
 * method keeps only the first parsed record or the default when there are none. Every other entity
 * type is a multi-record source, returned as the sequence from Helper.GetEnumerable without
 * further processing. All getters share the one path object supplied at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Common;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader
{
    internal class CommonSnapshotReader : ICommonSnapshotReader
    {
        /// <summary>
        /// Holds the source location for every entity type; it is non-null after construction, so
        /// no method checks it again.
        /// </summary>
        private readonly CommonPath _path;


        /// <summary>
        /// Rejects a null path here, so a missing path fails at construction instead of at the
        /// first read.
        /// </summary>
        public CommonSnapshotReader(CommonPath path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            _path = path;
        }


        /// <summary>
        /// AccessFarm is passed as a method group, so the farm source is read inside AccessFarm,
        /// not in this method.
        /// </summary>
        public IProvider<Farm> GetFarmProvider()
        {
            return new ProviderFunction<Farm>(AccessFarm);
        }

        public IProvider<Version> GetVersionProvider()
        {
            return new ProviderFunction<Version>(AccessVersion);
        }

        public IProvider<CommonMetrics> GetCommonMetricsProvider()
        {
            return new ProviderFunction<CommonMetrics>(GetCommonMetrics);
        }

        /// <summary>
        /// Returns the Helper sequence for the level source directly; each list getter below has
        /// the same shape and differs only in the path property and the ConvertFromCsv parser it
        /// passes.
        /// </summary>
        public IEnumerable<Level> GetLevelProvider()
        {
            return Ellavan.Spa.Common.Sit.Snapshot.Reader.Helper.GetEnumerable<Level>(_path.Level, Level.ConvertFromCsv);
        }

        public IEnumerable<PermissionPolicy> GetPolicyProvider()
        {
            return Ellavan.Spa.Common.Sit.Snapshot.Reader.Helper.GetEnumerable<PermissionPolicy>(_path.Policy, PermissionPolicy.ConvertFromCsv);
        }

        public IEnumerable<PrincipalMembership> GetPrincipalMembershipProvider()
        {
            return Ellavan.Spa.Common.Sit.Snapshot.Reader.Helper.GetEnumerable<PrincipalMembership>(_path.PrincipalMembership, PrincipalMembership.ConvertFromCsv);
        }

        public IEnumerable<AlternateUrl> GetAlternateUrlProvider()
        {
            return Ellavan.Spa.Common.Sit.Snapshot.Reader.Helper.GetEnumerable<AlternateUrl>(_path.AlternateUrl, AlternateUrl.ConvertFromCsv);
        }

        public IEnumerable<Anonymous> GetAnonymousPolicyProvider()
        {
            return Ellavan.Spa.Common.Sit.Snapshot.Reader.Helper.GetEnumerable<Anonymous>(_path.AnonymousPolicy, Anonymous.ConvertFromCsv);
        }

        public IEnumerable<PrincipalPolicy> GetPrincipalPolicyProvider()
        {
            return Ellavan.Spa.Common.Sit.Snapshot.Reader.Helper.GetEnumerable<PrincipalPolicy>(_path.PrincipalPolicy, PrincipalPolicy.ConvertFromCsv);
        }

        public IEnumerable<TransitPrincipal> GetTransitPrincipalProvider()
        {
            return Ellavan.Spa.Common.Sit.Snapshot.Reader.Helper.GetEnumerable<TransitPrincipal>(_path.TransitPrincipal, TransitPrincipal.ConvertFromCsv);
        }

        public IEnumerable<Principal> GetPrincipalProvider()
        {
            return Ellavan.Spa.Common.Sit.Snapshot.Reader.Helper.GetEnumerable<Principal>(_path.Principal, Principal.ConvertFromCsv);
        }

        public IEnumerable<SiteCollection> GetSiteCollectionProvider()
        {
            return Ellavan.Spa.Common.Sit.Snapshot.Reader.Helper.GetEnumerable<SiteCollection>(_path.SiteCollection, SiteCollection.ConvertFromCsv);
        }

        public IEnumerable<WebApplication> GetWebApplicationProvider()
        {
            return Ellavan.Spa.Common.Sit.Snapshot.Reader.Helper.GetEnumerable<WebApplication>(_path.WebApplication, WebApplication.ConvertFromCsv);
        }

        public IEnumerable<WebApplicationZone> GetWebApplicationZoneProvider()
        {
            return Ellavan.Spa.Common.Sit.Snapshot.Reader.Helper.GetEnumerable<WebApplicationZone>(_path.WebApplicationZone, WebApplicationZone.ConvertFromCsv);
        }

        public IEnumerable<PrincipalPolicyPermission> GetPrincipalPolicyPermissionProvider()
        {
            return Ellavan.Spa.Common.Sit.Snapshot.Reader.Helper.GetEnumerable<PrincipalPolicyPermission>(_path.PrincipalPolicyPermission, PrincipalPolicyPermission.ConvertFromCsv);
        }


        /// <summary>
        /// Only the first parsed row is used and any further rows are ignored; FirstOrDefault gives
        /// the default value when the source yields no rows.
        /// </summary>
        private Farm AccessFarm()
        {
            return Ellavan.Spa.Common.Sit.Snapshot.Reader.Helper
                            .GetEnumerable<Farm>(_path.Farm, Farm.ConvertFromCsv)
                            .FirstOrDefault();
        }

        /// <summary>
        /// Parses with CsvConverter.ToVersion rather than a ConvertFromCsv on the type, and, like
        /// AccessFarm, keeps the first row or the default.
        /// </summary>
        private Version AccessVersion()
        {
            return Ellavan.Spa.Common.Sit.Snapshot.Reader.Helper
                            .GetEnumerable<Version>(_path.Version, CsvConverter.ToVersion)
                            .FirstOrDefault();
        }

        /// <summary>
        /// Applies the same first-row-or-default rule to the common metrics source.
        /// </summary>
        private CommonMetrics GetCommonMetrics()
        {
            return Ellavan.Spa.Common.Sit.Snapshot.Reader.Helper
                            .GetEnumerable<CommonMetrics>(_path.CommonMetrics, CommonMetrics.ConvertFromCsv)
                            .FirstOrDefault();
        }
    }
}
