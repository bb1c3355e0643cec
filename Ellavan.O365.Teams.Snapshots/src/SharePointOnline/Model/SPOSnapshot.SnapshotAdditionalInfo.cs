/*
 * Reports three extra-info pairs, in order: Document.URLProperty, Team.OriginalIdProperty and
 * Team.EmailProperty.
 */
using System.Collections.Generic;

namespace Ellavan.O365.Teams.Snapshots.SharePointOnline.Model
{
    public partial class SPOSnapshot : SitSnapshot
    {
        protected override IEnumerable<(string, string)> GetSnapshotAdditionalInfo()
        {
            yield return Document.URLProperty;
            yield return Team.OriginalIdProperty;
            yield return Team.EmailProperty;
        }
    }
}
