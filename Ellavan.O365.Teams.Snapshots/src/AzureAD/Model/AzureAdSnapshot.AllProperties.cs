using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Teams.Snapshots.AzureAD.Model
{
    /// <summary>
    /// The class represents imports from collector. 
    /// Includes all AzureAD Teams and Users (Team owner, Team member, Team guest).
    /// </summary>
    public partial class AzureAdSnapshot : SitSnapshot
    {
        /// <summary>
        /// Assumes all teams share one property set and all users share another, so only the first
        /// of each is read. An empty collection contributes nothing.
        /// </summary>
        public override IEnumerable<(String Name, String FriendlyName)> GetAllProperties()
        {
            // Check first element in the Team and the User collection to get mapped properties
            if (Teams.Values.Count > 0)
            {
                foreach (var property in Teams.Values.First().Properties.Select(p => (p.InternalName, p.FriendlyName)))
                {
                    yield return property;
                }
            }

            if (Users.Values.Count > 0)
            {
                foreach (var property in Users.Values.First().Properties.Select(p => (p.InternalName, p.FriendlyName)))
                {
                    yield return property;
                }
            }
        }
    }
}
