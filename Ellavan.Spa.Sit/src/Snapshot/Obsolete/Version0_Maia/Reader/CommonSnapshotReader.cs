/*
 * Reads the legacy snapshot's common tables through the locations held by a CommonPath. Each
 * public getter pairs one path entry with the matching entity's ConvertFromCsv and returns the
 * sequence that GetEnumerable builds. The farm differs: it is wrapped in a provider that calls
 * GetFarm through a delegate, and only the first farm row is kept. The reader shares only the path
 * object passed to its constructor.
 */
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.PathResolver;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Reader
{
    /// <inheritdoc />
    internal class CommonSnapshotReader : ICommonSnapshotReader
    {
        private readonly CommonPath _path;

        public CommonSnapshotReader(CommonPath path)
        {
            // A null path is rejected here, so every getter can dereference _path without checking
            // it.
            this._path = path ?? throw new ArgumentNullException(nameof(path));
        }

        /// <inheritdoc />
        public IProvider<Farm> GetFarmProvider()
        {
            // The lambda defers GetFarm, so no farm row is read when this method runs, only when
            // the provider invokes the delegate.
            return new ProviderFunction<Farm>(() => this.GetFarm());
        }

        /// <inheritdoc />
        public IEnumerable<Level> GetLevelProvider()
        {
            // Each getter from here on keeps no cache and calls GetEnumerable afresh. Two calls
            // therefore produce two separate sequences from the same path entry.
            return this._path.Level.GetEnumerable<Level>(Level.ConvertFromCsv);
        }

        /// <inheritdoc />
        public IEnumerable<PermissionPolicy> GetPolicyProvider()
        {
            return this._path.Policy.GetEnumerable<PermissionPolicy>(PermissionPolicy.ConvertFromCsv);
        }

        /// <inheritdoc />
        public IEnumerable<PrincipalMembership> GetPrincipalMembershipProvider()
        {
            return this._path.PrincipalMembership.GetEnumerable<PrincipalMembership>(PrincipalMembership.ConvertFromCsv);
        }

        /// <inheritdoc />
        public IEnumerable<AlternateUrl> GetAlternateUrlProvider()
        {
            return this._path.AlternateUrl.GetEnumerable<AlternateUrl>(AlternateUrl.ConvertFromCsv);
        }

        /// <inheritdoc />
        public IEnumerable<Anonymous> GetAnonymousPolicyProvider()
        {
            // The AnonymousPolicy entry is converted into Anonymous entities.
            return this._path.AnonymousPolicy.GetEnumerable<Anonymous>(Anonymous.ConvertFromCsv);
        }

        /// <inheritdoc />
        public IEnumerable<PrincipalPolicy> GetPrincipalPolicyProvider()
        {
            return this._path.PrincipalPolicy.GetEnumerable<PrincipalPolicy>(PrincipalPolicy.ConvertFromCsv);
        }

        /// <inheritdoc />
        public IEnumerable<TransitPrincipal> GetTransitPrincipalProvider()
        {
            return this._path.TransitPrincipal.GetEnumerable<TransitPrincipal>(TransitPrincipal.ConvertFromCsv);
        }

        /// <inheritdoc />
        public IEnumerable<Principal> GetPrincipalProvider()
        {
            return this._path.Principal.GetEnumerable<Principal>(Principal.ConvertFromCsv);
        }

        /// <inheritdoc />
        public IEnumerable<SiteCollection> GetSiteCollectionProvider()
        {
            return this._path.SiteCollection.GetEnumerable<SiteCollection>(SiteCollection.ConvertFromCsv);
        }

        /// <inheritdoc />
        public IEnumerable<WebApplication> GetWebApplicationProvider()
        {
            return this._path.WebApplication.GetEnumerable<WebApplication>(WebApplication.ConvertFromCsv);
        }

        /// <inheritdoc />
        public IEnumerable<WebApplicationZone> GetWebApplicationZoneProvider()
        {
            return this._path.WebApplicationZone.GetEnumerable<WebApplicationZone>(WebApplicationZone.ConvertFromCsv);
        }

        /// <inheritdoc />
        public IEnumerable<PrincipalPolicyPermission> GetPrincipalPolicyPermissionProvider()
        {
            return this._path.PrincipalPolicyPermission.GetEnumerable<PrincipalPolicyPermission>(PrincipalPolicyPermission.ConvertFromCsv);
        }

        /// <summary>
        /// GetFarm is called only from the delegate built in GetFarmProvider.
        /// </summary>
        private Farm GetFarm()
        {
            // Only the first row is used and any further rows are ignored. If the sequence has no
            // rows, FirstOrDefault returns the default of Farm instead of throwing.
            return this._path.Farm.GetEnumerable<Farm>(Farm.ConvertFromCsv).FirstOrDefault();
        }
    }
}
