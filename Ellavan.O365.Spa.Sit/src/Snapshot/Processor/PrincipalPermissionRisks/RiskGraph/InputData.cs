/*
 * Bundles the three raw sequences that LinkedGraphFactory reads (principals, parent/child
 * memberships and transit-id aliases) so they can be handed to graph loading as one value.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.RiskGraph
{
    internal class InputData
    {
        /// <summary>
        /// The sequences are stored exactly as given and are not materialized. LinkedGraphFactory
        /// enumerates Principals twice, once to count it and once to load it, so a lazy source is
        /// evaluated twice.
        /// </summary>
        private readonly IEnumerable<Principal> _principals;
        private readonly IEnumerable<PrincipalMembership> _principalsMemberships;
        private readonly IEnumerable<TransitPrincipal> _transitPrincipals;

        public InputData(IEnumerable<Principal> principals, IEnumerable<PrincipalMembership> principalsMemberships, IEnumerable<TransitPrincipal> transitPrincipals)
        {
            _principals = Throw.IfNullElseReturn(principals, nameof(principals));
            _principalsMemberships = Throw.IfNullElseReturn(principalsMemberships, nameof(principalsMemberships));
            _transitPrincipals = Throw.IfNullElseReturn(transitPrincipals, nameof(transitPrincipals));
        }

        public IEnumerable<Principal> Principals => _principals;

        public IEnumerable<PrincipalMembership> PrincipalsMemberships => _principalsMemberships;

        public IEnumerable<TransitPrincipal> TransitPrincipals => _transitPrincipals;
    }
}
