/*
 * Reads a snapshot's common data out of a zip archive, with one CSV entry per entity kind. Each
 * entry path comes from the CommonPath given at construction. Every read goes through
 * Helper.GetZipArchiveEnumerable with the shared StreamReader policy and that entity's CSV
 * converter. List data is returned as the sequence the helper produces. The single-record farm,
 * version and metrics entries are exposed as providers around private methods that keep only the
 * first converted row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ellavan.Spa.Sit.Snapshot.Reader
{
    internal class CommonSnapshotReaderZipArchive : ICommonSnapshotReader
    {
        /// <summary>
        /// Its properties are read each time a reader method runs, so each method picks up the path
        /// value current at that call rather than one captured at construction.
        /// </summary>
        private readonly PathResolver.CommonPath _path;
        /// <summary>
        /// Its type pairs a StreamReader with a string, matching the entry paths it is handed
        /// alongside on every helper call.
        /// </summary>
        private readonly Common.IContextCreationPolicy<StreamReader, string> _policy;

        public CommonSnapshotReaderZipArchive(PathResolver.CommonPath path,
            Common.IContextCreationPolicy<StreamReader, string> policy)
        {
            // Each argument is stored only after Throw.IfNullElseReturn has run on it, so the
            // reader methods below do no null checks of their own.
            _path = Ellavan.Common.Sit.Throw.IfNullElseReturn(path, nameof(path));
            _policy = Ellavan.Common.Sit.Throw.IfNullElseReturn(policy, nameof(policy));
        }

        #region ICommonSnapshotReader
        public Ellavan.Common.Sit.Provider.IProvider<Entity.Common.Farm> GetFarmProvider()
        {
            // The GetFarmEntity method itself is passed, not its result, so this call opens no
            // entry; the farm entry is read only when the delegate runs. The version and metrics
            // providers below follow the same pattern.
            return new Ellavan.Common.Sit.Provider.ProviderFunction<Entity.Common.Farm>(GetFarmEntity);
        }

        public Ellavan.Common.Sit.Provider.IProvider<Version> GetVersionProvider()
        {
            return new Ellavan.Common.Sit.Provider.ProviderFunction<Version>(GetVersionEntity);
        }

        public Ellavan.Common.Sit.Provider.IProvider<Entity.Common.CommonMetrics> GetCommonMetricsProvider()
        {
            return new Ellavan.Common.Sit.Provider.ProviderFunction<Entity.Common.CommonMetrics>(GetCommonMetricsEntity);
        }

        public IEnumerable<Entity.Common.AlternateUrl> GetAlternateUrlProvider()
        {
            var filepath = _path.AlternateUrl;
            // Each CSV row goes through the converter, and the helper's sequence is returned
            // unchanged; the list methods below differ only in path property and converter.
            return Common.Sit.Snapshot.Reader.Helper.GetZipArchiveEnumerable(filepath, _policy,
                Entity.Common.AlternateUrl.ConvertFromCsv);
        }

        public IEnumerable<Entity.Common.Anonymous> GetAnonymousPolicyProvider()
        {
            var filepath = _path.AnonymousPolicy;
            return Common.Sit.Snapshot.Reader.Helper.GetZipArchiveEnumerable(filepath, _policy,
                Entity.Common.Anonymous.ConvertFromCsv);
        }

        public IEnumerable<Entity.Common.Level> GetLevelProvider()
        {
            var filepath = _path.Level;
            return Common.Sit.Snapshot.Reader.Helper.GetZipArchiveEnumerable(filepath, _policy,
                Entity.Common.Level.ConvertFromCsv);
        }

        public IEnumerable<Entity.Common.PermissionPolicy> GetPolicyProvider()
        {
            var filepath = _path.Policy;
            return Common.Sit.Snapshot.Reader.Helper.GetZipArchiveEnumerable(filepath, _policy,
                Entity.Common.PermissionPolicy.ConvertFromCsv);
        }

        public IEnumerable<Entity.Common.PrincipalMembership> GetPrincipalMembershipProvider()
        {
            var filepath = _path.PrincipalMembership;
            return Common.Sit.Snapshot.Reader.Helper.GetZipArchiveEnumerable(filepath, _policy,
                Entity.Common.PrincipalMembership.ConvertFromCsv);
        }

        public IEnumerable<Entity.Common.PrincipalPolicy> GetPrincipalPolicyProvider()
        {
            var filepath = _path.PrincipalPolicy;
            return Common.Sit.Snapshot.Reader.Helper.GetZipArchiveEnumerable(filepath, _policy,
                Entity.Common.PrincipalPolicy.ConvertFromCsv);
        }

        public IEnumerable<Entity.Common.TransitPrincipal> GetTransitPrincipalProvider()
        {
            var filepath = _path.TransitPrincipal;
            // Distinct with TransitPrincipalComparer drops any row the comparer judges equal to
            // one already yielded. For example, three rows where the second and third compare
            // equal give two entities. It runs lazily as the result is enumerated, and this is the
            // only list here that is de-duplicated.
            return Common.Sit.Snapshot.Reader.Helper.GetZipArchiveEnumerable(filepath, _policy,
                Entity.Common.TransitPrincipal.ConvertFromCsv).Distinct(new Entity.Common.TransitPrincipalComparer());
        }

        public IEnumerable<Entity.Common.Principal> GetPrincipalProvider()
        {
            var filepath = _path.Principal;
            return Common.Sit.Snapshot.Reader.Helper.GetZipArchiveEnumerable(filepath, _policy,
                Entity.Common.Principal.ConvertFromCsv);
        }

        public IEnumerable<Entity.Common.SiteCollection> GetSiteCollectionProvider()
        {
            var filepath = _path.SiteCollection;
            return Common.Sit.Snapshot.Reader.Helper.GetZipArchiveEnumerable(filepath, _policy,
                Entity.Common.SiteCollection.ConvertFromCsv);
        }

        public IEnumerable<Entity.Common.WebApplication> GetWebApplicationProvider()
        {
            var filepath = _path.WebApplication;
            return Common.Sit.Snapshot.Reader.Helper.GetZipArchiveEnumerable(filepath, _policy,
                Entity.Common.WebApplication.ConvertFromCsv);
        }

        public IEnumerable<Entity.Common.WebApplicationZone> GetWebApplicationZoneProvider()
        {
            var filepath = _path.WebApplicationZone;
            return Common.Sit.Snapshot.Reader.Helper.GetZipArchiveEnumerable(filepath, _policy,
                Entity.Common.WebApplicationZone.ConvertFromCsv);
        }

        public IEnumerable<Entity.Common.PrincipalPolicyPermission> GetPrincipalPolicyPermissionProvider()
        {
            var filepath = _path.PrincipalPolicyPermission;
            return Common.Sit.Snapshot.Reader.Helper.GetZipArchiveEnumerable(filepath, _policy,
                Entity.Common.PrincipalPolicyPermission.ConvertFromCsv);
        }
        #endregion

        #region private

        private Entity.Common.Farm GetFarmEntity()
        {
            var filepath = _path.Farm;
            // FirstOrDefault keeps the first converted row and ignores the rest; an empty entry
            // yields the type's default value.
            return Common.Sit.Snapshot.Reader.Helper.GetZipArchiveEnumerable(filepath, _policy,
                Entity.Common.Farm.ConvertFromCsv).FirstOrDefault();
        }

        private Version GetVersionEntity()
        {
            var filepath = _path.Version;
            // This uses the shared CsvConverter.ToVersion instead of an entity converter; an empty
            // entry gives null, since Version is a reference type.
            return Common.Sit.Snapshot.Reader.Helper.GetZipArchiveEnumerable(filepath, _policy,
                Common.CsvConverter.ToVersion).FirstOrDefault();
        }

        private Entity.Common.CommonMetrics GetCommonMetricsEntity()
        {
            var filepath = _path.CommonMetrics;
            return Common.Sit.Snapshot.Reader.Helper.GetZipArchiveEnumerable(filepath, _policy,
                Entity.Common.CommonMetrics.ConvertFromCsv).FirstOrDefault();
        }
        #endregion
    }
}
