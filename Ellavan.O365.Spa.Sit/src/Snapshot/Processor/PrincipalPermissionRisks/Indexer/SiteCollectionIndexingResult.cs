/*
 * Holds two sets of integer ids produced by site-collection indexing: the effective admin ids and
 * the indexed root object ids.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer
{
    internal class SiteCollectionIndexingResult
    {
        private readonly HashSet<int> _indexedRootObjectsIds;
        private readonly HashSet<int> _effectiveAdminIds;

        public SiteCollectionIndexingResult(HashSet<int> effectiveAdminIds, HashSet<int> indexedRootObjectsIds)
        {
            _effectiveAdminIds = Throw.IfNullElseReturn(effectiveAdminIds, nameof(effectiveAdminIds));
            _indexedRootObjectsIds = Throw.IfNullElseReturn(indexedRootObjectsIds, nameof(indexedRootObjectsIds));
        }

        /// <summary>
        /// The getters return the stored sets themselves, so a change made through them is seen by
        /// every holder of this result.
        /// </summary>
        public HashSet<int> IndexedRootObjectsIds => _indexedRootObjectsIds;
        public HashSet<int> EffectiveAdminIds => _effectiveAdminIds;
    }
}
