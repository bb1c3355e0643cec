/*
 * Reads the common part of a snapshot by mapping each record kind to a path held on a CommonPath
 * and passing that path, a shared reader-creation policy and the kind's CSV converter to
 * Helper.GetZipArchiveEnumerable. Collection kinds return that enumerable directly to the caller.
 * The single-record kinds (farm, version, common metrics) pass a private read method itself, not
 * its result, to a ProviderFunction, and keep only the first record. Both collaborators are fixed
 * in the constructor and only read by the getters, so the getters need no particular call order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.PathResolver;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader
{
    internal class CommonSnapshotReaderZipArchive :
        ICommonSnapshotReader
    {
        /// <summary>
        /// Supplies the path for each record kind; each getter reads exactly one of its properties
        /// per call.
        /// </summary>
        private readonly CommonPath _commonPath;
        /// <summary>
        /// Handed unchanged to every Helper call, so one policy instance serves all fifteen record
        /// kinds.
        /// </summary>
        private readonly IContextCreationPolicy<StreamReader, string> _policy;

        /// <summary>
        /// Both arguments go through Throw.IfNullElseReturn with a message tagging this class, CTOR
        /// and the parameter name, for example "[CommonSnapshotReaderZipArchive][CTOR] policy", so
        /// the text identifies which dependency was checked.
        /// </summary>
        public CommonSnapshotReaderZipArchive(
            CommonPath commonPath,
            IContextCreationPolicy<StreamReader, string> policy)
        {
            _commonPath = Throw.IfNullElseReturn(commonPath, 
                $"[{nameof(CommonSnapshotReaderZipArchive)}][CTOR] {nameof(commonPath)}");

            _policy = Throw.IfNullElseReturn(policy, 
                $"[{nameof(CommonSnapshotReaderZipArchive)}][CTOR] {nameof(policy)}");
        }

        /// <summary>
        /// Wraps ReadFarm in a provider without calling it, so no farm data is read inside this
        /// method; the version and metrics providers below follow the same shape.
        /// </summary>
        public IProvider<Farm> GetFarmProvider()
        {
            return new ProviderFunction<Farm>(ReadFarm);
        }

        public IProvider<Version> GetVersionProvider()
        {
            return new ProviderFunction<Version>(ReadVersion);
        }

        public IProvider<CommonMetrics> GetCommonMetricsProvider()
        {
            return new ProviderFunction<CommonMetrics>(ReadCommonMetrics);
        }

        /// <summary>
        /// Each call reads the path again and makes a fresh Helper call, so repeated calls give
        /// separate enumerables; every collection getter below has this shape and differs only in
        /// the CommonPath property and the converter.
        /// </summary>
        public IEnumerable<AlternateUrl> GetAlternateUrlProvider()
        {
            var value = _commonPath.AlternateUrl;
            var policy = _policy;
            return Helper.GetZipArchiveEnumerable(value, policy, AlternateUrl.ConvertFromCsv);
        }

        public IEnumerable<Anonymous> GetAnonymousPolicyProvider()
        {
            var value = _commonPath.AnonymousPolicy;
            var policy = _policy;
    
            return Helper.GetZipArchiveEnumerable(value, policy, Anonymous.ConvertFromCsv);
        }

        public IEnumerable<Level> GetLevelProvider()
        {
            var value = _commonPath.Level;
            var policy = _policy;

            return Helper.GetZipArchiveEnumerable(
                value, policy, Level.ConvertFromCsv);
        }

        public IEnumerable<PermissionPolicy> GetPolicyProvider()
        {
            var value = _commonPath.Policy;
            var policy = _policy;

            return Helper.GetZipArchiveEnumerable(
                value, policy, PermissionPolicy.ConvertFromCsv);
        }

        public IEnumerable<PrincipalMembership> GetPrincipalMembershipProvider()
        {
            var value = _commonPath.PrincipalMembership;
            var policy = _policy;
            
            return Helper.GetZipArchiveEnumerable(value, policy, PrincipalMembership.ConvertFromCsv);
        }

        public IEnumerable<PrincipalPolicy> GetPrincipalPolicyProvider()
        {
            var value = _commonPath.PrincipalPolicy;
            var policy = _policy;
            
            return Helper.GetZipArchiveEnumerable<PrincipalPolicy>(value, policy, PrincipalPolicy.ConvertFromCsv);
        }

        public IEnumerable<TransitPrincipal> GetTransitPrincipalProvider()
        {
            var value = _commonPath.TransitPrincipal;
            var policy = _policy;

            return Helper.GetZipArchiveEnumerable<TransitPrincipal>(value, policy, TransitPrincipal.ConvertFromCsv);
        }

        public IEnumerable<Principal> GetPrincipalProvider()
        {
            var value = _commonPath.Principal;
            var policy = _policy;

            return Helper.GetZipArchiveEnumerable(value, policy, Principal.ConvertFromCsv);
        }

        public IEnumerable<SiteCollection> GetSiteCollectionProvider()
        {
            var value = _commonPath.SiteCollection;
            var policy = _policy;

            return Helper.GetZipArchiveEnumerable(value, policy, SiteCollection.ConvertFromCsv);
        }

        public IEnumerable<WebApplication> GetWebApplicationProvider()
        {
            var value = _commonPath.WebApplication;
            var policy = _policy;
            
            return Helper.GetZipArchiveEnumerable(value, policy, WebApplication.ConvertFromCsv);
        }

        public IEnumerable<WebApplicationZone> GetWebApplicationZoneProvider()
        {
            var value = _commonPath.WebApplicationZone;
            var policy = _policy;
            
            return Helper.GetZipArchiveEnumerable(value, policy, WebApplicationZone.ConvertFromCsv);
        }

        public IEnumerable<PrincipalPolicyPermission> GetPrincipalPolicyPermissionProvider()
        {
            var value = _commonPath.PrincipalPolicyPermission;
            var policy = _policy;
            
            return Helper.GetZipArchiveEnumerable<PrincipalPolicyPermission>(value, policy, PrincipalPolicyPermission.ConvertFromCsv);
        }

        /// <summary>
        /// Keeps only the first Farm record; later records are ignored, and an empty source gives
        /// the type's default value rather than an exception, as FirstOrDefault does.
        /// </summary>
        private Farm ReadFarm()
        {
            var value = _commonPath.Farm;
            var policy = _policy;
            return Helper.GetZipArchiveEnumerable(value, policy, Farm.ConvertFromCsv)
                .FirstOrDefault();
        }

        /// <summary>
        /// Unlike the other kinds, the converter here is CsvConverter.ToVersion rather than a
        /// ConvertFromCsv method on the entity type; the same first-record, default-on-empty rule
        /// applies.
        /// </summary>
        private Version ReadVersion()
        {
            var value = _commonPath.Version;
            var policy = _policy;
            return Helper.GetZipArchiveEnumerable(value, policy, CsvConverter.ToVersion)
                .FirstOrDefault();
        }

        /// <summary>
        /// Same first-or-default rule as ReadFarm, applied to the CommonMetrics path.
        /// </summary>
        private CommonMetrics ReadCommonMetrics()
        {
            var value = _commonPath.CommonMetrics;
            var policy = _policy;
            return Helper.GetZipArchiveEnumerable(value, policy, CommonMetrics.ConvertFromCsv)
                .FirstOrDefault();
        }
    }
}
