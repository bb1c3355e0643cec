/*
 * Common read shape for snapshot objects. Url, the id and Type are read-only, while Taxonomies can
 * also be set.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;

namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection
{
    interface ISpoObject
    {
        string Url { get; }

        string SharePointOnlineId { get; }

        string Taxonomies { get; set; }

        SpoObjectType Type { get; }
    }
}
