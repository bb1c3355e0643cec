/*
 * Reads the common tables of a snapshot from an archive. Each getter pairs one entry path from
 * CommonPath with the matching entity's ConvertFromCsv, and hands both, with the shared stream
 * policy, to Helper.GetZipArchiveEnumerable. The getters open nothing themselves: they only build
 * the lambdas that later create CSV readers. The farm is the one table exposed as a single value
 * through a provider rather than as a sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.PathResolver;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Reader
{
    internal class CommonSnapshotReaderZipArchive : ICommonSnapshotReader
    {
        /// <summary>
        /// Holds one entry path per entity type; each path later becomes the context string given
        /// to m_Policy.Create.
        /// </summary>
        private readonly CommonPath m_CommonPath;
        /// <summary>
        /// Turns an entry path into a stream; every getter shares this one instance.
        /// </summary>
        private readonly IContextCreationPolicy<System.IO.Stream, string> m_Policy;

        /// <summary>
        /// Both fields are readonly and set only here, so every getter reads the paths and uses the
        /// stream policy given at construction.
        /// </summary>
        public CommonSnapshotReaderZipArchive(CommonPath commonPath, IContextCreationPolicy<System.IO.Stream, string> policy)
        {
            m_CommonPath = Throw.IfNullElseReturn(commonPath, nameof(commonPath));
            m_Policy = Throw.IfNullElseReturn(policy, nameof(policy));
        }

        #region ICommonSnapshotReader implementation

        public IProvider<Farm> GetFarmProvider()
        {
            // Wrapping GetFarm in a lambda means the farm entry is read only when the provider's
            // function is invoked, not when GetFarmProvider is called.
            return new ProviderFunction<Farm>(() => GetFarm());
        }

        public IEnumerable<AlternateUrl> GetAlternateUrlProvider()
        {
            // Each row string of the entry is turned into an entity by the converter passed here;
            // the getters below repeat this with their own path and converter.
            return Helper.GetZipArchiveEnumerable(m_CommonPath.AlternateUrl, m_Policy, str => AlternateUrl.ConvertFromCsv(str));
        }

        public IEnumerable<Anonymous> GetAnonymousPolicyProvider()
        {
            return Helper.GetZipArchiveEnumerable(m_CommonPath.AnonymousPolicy, m_Policy, str => Anonymous.ConvertFromCsv(str));
        }

        public IEnumerable<Level> GetLevelProvider()
        {
            return Helper.GetZipArchiveEnumerable(m_CommonPath.Level, m_Policy, str => Level.ConvertFromCsv(str));
        }

        public IEnumerable<PermissionPolicy> GetPolicyProvider()
        {
            return Helper.GetZipArchiveEnumerable(m_CommonPath.Policy, m_Policy, str => PermissionPolicy.ConvertFromCsv(str));
        }

        public IEnumerable<PrincipalMembership> GetPrincipalMembershipProvider()
        {
            return Helper.GetZipArchiveEnumerable(m_CommonPath.PrincipalMembership, m_Policy, str => PrincipalMembership.ConvertFromCsv(str));
        }

        public IEnumerable<PrincipalPolicy> GetPrincipalPolicyProvider()
        {
            return Helper.GetZipArchiveEnumerable(m_CommonPath.PrincipalPolicy, m_Policy, str => PrincipalPolicy.ConvertFromCsv(str));
        }

        public IEnumerable<TransitPrincipal> GetTransitPrincipalProvider()
        {
            return Helper.GetZipArchiveEnumerable(m_CommonPath.TransitPrincipal, m_Policy, str => TransitPrincipal.ConvertFromCsv(str));
        }

        public IEnumerable<Principal> GetPrincipalProvider()
        {
            return Helper.GetZipArchiveEnumerable(m_CommonPath.Principal, m_Policy, str => Principal.ConvertFromCsv(str));
        }

        public IEnumerable<SiteCollection> GetSiteCollectionProvider()
        {
            return Helper.GetZipArchiveEnumerable(m_CommonPath.SiteCollection, m_Policy, str => SiteCollection.ConvertFromCsv(str));
        }

        public IEnumerable<WebApplication> GetWebApplicationProvider()
        {
            return Helper.GetZipArchiveEnumerable(m_CommonPath.WebApplication, m_Policy, str => WebApplication.ConvertFromCsv(str));
        }

        public IEnumerable<WebApplicationZone> GetWebApplicationZoneProvider()
        {
            return Helper.GetZipArchiveEnumerable(m_CommonPath.WebApplicationZone, m_Policy, str => WebApplicationZone.ConvertFromCsv(str));
        }

        public IEnumerable<PrincipalPolicyPermission> GetPrincipalPolicyPermissionProvider()
        {
            // Permission rows have their own entry path, separate from the principal policy rows
            // read by GetPrincipalPolicyProvider.
            return Helper.GetZipArchiveEnumerable(m_CommonPath.PrincipalPolicyPermission, m_Policy, str => PrincipalPolicyPermission.ConvertFromCsv(str));
        }

        #endregion

        private Farm GetFarm()
        {
            // FirstOrDefault takes only the first row and stops enumerating, so any later rows are
            // ignored; an empty entry yields default(Farm).
            return Helper.GetZipArchiveEnumerable(m_CommonPath.Farm, m_Policy, str => Farm.ConvertFromCsv(str)).FirstOrDefault();
        }
    }
}
