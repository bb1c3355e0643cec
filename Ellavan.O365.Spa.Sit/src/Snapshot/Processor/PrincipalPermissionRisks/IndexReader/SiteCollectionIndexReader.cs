/*
 * Builds a SiteCollectionIndex for each site collection in a snapshot. It keeps only the effective
 * permissions that are held by principals the risk expert flags and that are granted on objects
 * that are subtree roots. The flagged principals are read once from the common snapshot reader,
 * keyed by id, and shared by every call to Get. Get reads one site collection's subtree infos,
 * permissions and metrics, groups the kept permissions by object, and wraps them in this
 * namespace's index types. Enumerating the reader calls Get once per site collection, lazily.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;
using Ellavan.Spa.Common.ContextProvider;
using Principal = Ellavan.O365.Spa.Sit.Snapshot.Entity.Common.Principal;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.IndexReader
{
    class SiteCollectionIndexReader : IContextProvider<int, SiteCollectionIndex>, IEnumerable<SiteCollectionIndex>
    {
        readonly ISnapshotReader _snapshotReader;
        readonly IRiskExpert _riskExpert;
        readonly Lazy<IReadOnlyDictionary<int, Principal>> _riskPrincipals;

        public SiteCollectionIndexReader(ISnapshotReader snapshotReader, IRiskExpert riskExpert)
        {
            _snapshotReader = snapshotReader ?? throw new ArgumentNullException(nameof(snapshotReader));
            _riskExpert     = riskExpert     ?? throw new ArgumentNullException(nameof(riskExpert));
            // Built on first use and then shared. ExecutionAndPublication lets only one thread run
            // the query while all others wait for its result. ToDictionary throws if two
            // principals share an Id.
            _riskPrincipals = new Lazy<IReadOnlyDictionary<int, Principal>>(
                () => snapshotReader.GetCommonSnapshotReader()
                                    .GetPrincipals()
                                    .Where(p => riskExpert.IsRiskPrincipal(p))
                                    .ToDictionary(p => p.Id, p => p),
                LazyThreadSafetyMode.ExecutionAndPublication);
        }

        public IEnumerator<SiteCollectionIndex> GetEnumerator()
        {
            foreach (var siteCollection in _snapshotReader.GetCommonSnapshotReader().GetSiteCollections())
                yield return Get(siteCollection.Id);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public SiteCollectionIndex Get(int siteCollectionId)
        {
            var siteCollectionSnapshotReader = _snapshotReader.GetSiteCollectionSnapshotReader(siteCollectionId);
            // Keyed by root id so that each permission can be matched to the subtree it starts; a
            // duplicate RootId makes ToDictionary throw.
            var subtreeInfos = siteCollectionSnapshotReader.GetSubtreeInfos().ToDictionary(s => s.RootId, s => s);

            var permissions = siteCollectionSnapshotReader
                .GetEffectivePrincipalPermissions()
                .Where(p => _riskPrincipals.Value.ContainsKey(p.PrincipalId) && subtreeInfos.ContainsKey(p.ObjectId))
                .GroupBy(p => p.ObjectId);

            // The outer sequence becomes a list below, but each set's principal entries stay a
            // deferred Select over its group. Each enumeration of PrincipalsPermissions therefore
            // creates new PrincipalPermissionSet objects, which still compare equal by value.
            var subtreesPermissions = permissions.Select(p => new ObjectsSubtreePermissionsSet(subtreeInfos[p.Key], p.Select(s => new PrincipalPermissionSet(_riskPrincipals.Value[s.PrincipalId], s.Permissions))));
            var metrics = siteCollectionSnapshotReader.GetMetrics();

            return new SiteCollectionIndex(siteCollectionId, metrics, subtreesPermissions.ToList());
        }
    }
}
