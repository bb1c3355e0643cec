/*
 * Yields extra snapshot info as string pairs, taken from the properties of the first team only and
 * then of the first user only.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Teams.Snapshots.AzureAD.Model
{
    public partial class AzureAdSnapshot : SitSnapshot
    {
        protected override IEnumerable<(string, string)> GetSnapshotAdditionalInfo()
        {
            // These count checks keep First from throwing on an empty collection, so an empty side
            // adds nothing.
            if (this.Teams.Values.Count > 0)
            {
                foreach (var property in this.Teams.Values.First().Properties.Select(ConvertPropertyAsTuple))
                {
                    yield return property;
                }
            }
            if (this.Users.Values.Count > 0)
            {
                foreach (var property in this.Users.Values.First().Properties.Select(ConvertPropertyAsTuple))
                {
                    yield return property;
                }
            }
        }
    }
}
