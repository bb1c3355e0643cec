/*
 * Maps transit ids to principal ids, built once from TransitPrincipal records. An id without a
 * mapping resolves to itself, so callers may pass either kind of id.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.Spa.Sit.Snapshot.Processor.EveryoneSharedObjects
{
    class TransitResolver
    {
        private readonly IDictionary<int, int> _transitToPrincipal;

        public TransitResolver(IEnumerable<TransitPrincipal> permissionsTransitPrincipals)
        {
            _transitToPrincipal = GetDictionary(permissionsTransitPrincipals);
        }

        /// <summary>
        /// With a record (transit 7, principal 3), 7 resolves to 3 and 5 resolves to 5.
        /// </summary>
        public int GetPrincipalId(int transitId)
        {
            int principalId;
            if (!_transitToPrincipal.TryGetValue(transitId, out principalId))
            {
                return transitId;
            }

            return principalId;
        }

        private static IDictionary<int, int> GetDictionary(IEnumerable<TransitPrincipal> transits)
        {
            Dictionary<int, int> ret = new Dictionary<int, int>();
            foreach (TransitPrincipal transit in transits)
            {
                // An exact repeat of a transit and principal pair is skipped, so duplicate records
                // do not reach Add.
                if (ret.Contains(new KeyValuePair<int, int>(transit.TransitId, transit.PrincipalId)))
                {
                    continue;
                }
                ret.Add(transit.TransitId, transit.PrincipalId);
            }
            return ret;
        }
    }

}
