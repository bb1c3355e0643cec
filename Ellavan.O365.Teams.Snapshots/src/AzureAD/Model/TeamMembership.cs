/*
 * Links a team id to a user id with a free-form role string that GetRole maps to a TeamRole value.
 */
using System;
using System.Diagnostics;

namespace Ellavan.O365.Teams.Snapshots.AzureAD.Model
{
    [DebuggerDisplay("{TeamId}, {UserId}, {Role}")]
    public class TeamMembership : System.Collections.Generic.IEqualityComparer<TeamMembership>
    {
        private readonly Guid teamId;
        private readonly Guid userId;

        private string role;

        public TeamMembership(Guid teamId, Guid userId)
        {
            this.teamId = teamId;
            this.userId = userId;
        }

        public Guid TeamId => teamId;

        public Guid UserId => userId;

        public string Role { get => role; set => role = value; }

        /// <summary>
        /// Matches the role against three fixed strings ignoring case; a null or unmatched role
        /// gives TeamRole.None.
        /// </summary>
        public TeamRole GetRole()
        {
            if (string.Equals(this.Role, Y00Y.DecryptString(770228966), StringComparison.OrdinalIgnoreCase))
            {
                return TeamRole.Owner;
            }
            if (string.Equals(this.Role, Y00Y.DecryptString(770229994), StringComparison.OrdinalIgnoreCase))
            {
                return TeamRole.Member;
            }
            if (string.Equals(this.Role, Y00Y.DecryptString(770228978), StringComparison.OrdinalIgnoreCase))
            {
                return TeamRole.Guest;
            }
            return TeamRole.None;
        }

        /// <summary>
        /// Two memberships are equal when team and user ids match, whatever their roles; the hash
        /// mixes the same two ids, e.g. id hashes 1 and 2 give (391 + 1) * 23 + 2 = 9018.
        /// </summary>
        public bool Equals(TeamMembership x, TeamMembership y)
        {
            return x.TeamId.Equals(y.TeamId) && x.UserId.Equals(y.UserId);
        }

        public int GetHashCode(TeamMembership obj)
        {
            return ((391 + obj.TeamId.GetHashCode()) * 23) + obj.UserId.GetHashCode();
        }
    }
}
