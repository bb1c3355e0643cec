/*
 * Holds the result of indexing one site collection: its id, its metrics, and one
 * ObjectsSubtreePermissionsSet for each subtree root on which risk principals hold permissions.
 * Instances compare by value, so indexes built from the same snapshot data are equal when their
 * sets come in the same order.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.IndexReader
{
    class SiteCollectionIndex
    {
        readonly int                                  _siteCollectionId;
        readonly SiteCollectionMetrics                _metrics;
        /// <summary>
        /// SiteCollectionIndexReader passes a list here, so enumerating this outer collection does
        /// not rerun the snapshot query.
        /// </summary>
        readonly IEnumerable<ObjectsSubtreePermissionsSet> _objectsPermissionsSets;

        public SiteCollectionIndex(int siteCollectionId, SiteCollectionMetrics metrics, IEnumerable<ObjectsSubtreePermissionsSet> objectsPermissionsSets)
        {
            _siteCollectionId       = siteCollectionId;
            _metrics                = metrics;
            _objectsPermissionsSets = objectsPermissionsSets;
        }

        public int SiteCollectionId => _siteCollectionId;

        public SiteCollectionMetrics Metrics => _metrics;

        public IEnumerable<ObjectsSubtreePermissionsSet> ObjectsPermissionsSets => _objectsPermissionsSets;
        
        public override bool Equals(object obj)
        {
            var other = obj as SiteCollectionIndex;

            // Requires equal ids, equal metrics under the default comparer, and both set
            // collections non-null and equal element by element in the same order.
            return other != null &&
                   SiteCollectionId == other.SiteCollectionId &&
                   EqualityComparer<SiteCollectionMetrics>.Default.Equals(Metrics, other.Metrics) &&
                   ObjectsPermissionsSets != null && other.ObjectsPermissionsSets != null &&
                   ObjectsPermissionsSets.SequenceEqual(other.ObjectsPermissionsSets);
        }

        public override int GetHashCode()
        {
            var hashCode = 1761632606;
            hashCode = (hashCode + SiteCollectionId.GetHashCode()) * -1521134295;
            hashCode = (hashCode + EqualityComparer<SiteCollectionMetrics>.Default.GetHashCode(Metrics)) * -1521134295;
            // Set hashes are summed, so this ignores order even though Equals checks it; equal
            // sequences still give equal hashes.
            hashCode = hashCode + (ObjectsPermissionsSets?.Aggregate(0, (sum, p) => unchecked(sum + (p?.GetHashCode() ?? 0))) ?? 0);
            return hashCode;
        }
    }
}
