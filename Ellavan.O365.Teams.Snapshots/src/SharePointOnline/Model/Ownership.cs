/*
 * Links a team to a principal, and compares such links by their two object ids.
 */
using System.Collections.Generic;

namespace Ellavan.O365.Teams.Snapshots.SharePointOnline.Model
{
    public class Ownership : IEqualityComparer<Ownership>
    {
        private readonly Team _team;
        private readonly Principal _principal;

        public Ownership(Team team, Principal principal)
        {
            _team = team;
            _principal = principal;
        }

        public Team Team => _team;

        public Principal Principal => _principal;

        /// <summary>
        /// Reads only its arguments, so any instance can serve as the comparer; a null team or
        /// principal throws.
        /// </summary>
        public bool Equals(Ownership x, Ownership y)
        {
            return x.Team.ObjectId == y.Team.ObjectId && x.Principal.ObjectId == y.Principal.ObjectId;
        }

        public int GetHashCode(Ownership obj)
        {
            // XOR of the two id hashes, so equal pairs hash alike, as the comparer contract
            // requires.
            return obj.Team.ObjectId.GetHashCode() ^ obj.Principal.ObjectId.GetHashCode();
        }
    }
}
