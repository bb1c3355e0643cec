/*
 * Yields four property tuples in a fixed order. For the Team entries, the second item holds the
 * type string, such as "Edm.Guid".
 */
#region

using System.Collections.Generic;
using Ellavan.O365.Teams.Common;

#endregion

namespace Ellavan.O365.Teams.Snapshots.SharePointOnline.Model
{
    public partial class SPOSnapshot: SitSnapshot
    {
        public override IEnumerable<(string Name, string FriendlyName)> GetAllProperties()
        {
            yield return Document.URLProperty;
            yield return Team.OriginalIdProperty;
            yield return Team.EmailProperty;
            yield return Document.TaxonomiesProperty;
        }
    }
}
