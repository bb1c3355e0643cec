/*
 * Snapshot container that the writer fills with teams and users keyed by Guid, plus a set of
 * memberships, reported under a fixed segment name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Teams.Common;

namespace Ellavan.O365.Teams.Snapshots.AzureAD.Model
{
    public class AzureAdSnapshot : SitSnapshot
    {
        private readonly Dictionary<Guid, Team> teams;
        private readonly Dictionary<Guid, User> users;
        /// <summary>
        /// The set is created without a comparer, so memberships are told apart by reference, not
        /// by their team and user ids.
        /// </summary>
        private readonly HashSet<TeamMembership> membership;

        public AzureAdSnapshot(Session session) : base(session)
        {
            this.teams = new Dictionary<Guid, Team>();
            this.users = new Dictionary<Guid, User>();
            this.membership = new HashSet<TeamMembership>();
        }

        public override string SegmentName => Y00Y.DecryptString(770228948);

        public Dictionary<Guid, Team> Teams => teams;

        public Dictionary<Guid, User> Users => users;

        public HashSet<TeamMembership> TeamsMembership => membership;

        /// <summary>
        /// Yields one pair per property name, however many teams or users carry it (the SIT upload
        /// registers each name once). FriendlyName is null unless something assigned it after construction.
        /// </summary>
        public override IEnumerable<(string Name, string FriendlyName)> GetAllProperties()
        {
            foreach (var property in Teams.Values.SelectMany(_ => _.Properties).GroupBy(_ => _.InternalName).Select(_ => _.First()))
            {
                yield return (property.InternalName, property.FriendlyName);
            }
            foreach (var property in Users.Values.SelectMany(_ => _.Properties).GroupBy(_ => _.InternalName).Select(_ => _.First()))
            {
                yield return (property.InternalName, property.FriendlyName);
            }
        }
    }
}
