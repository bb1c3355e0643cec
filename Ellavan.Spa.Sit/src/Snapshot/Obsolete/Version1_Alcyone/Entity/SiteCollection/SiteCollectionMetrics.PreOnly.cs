namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.SiteCollection
{
    /// <summary>
    /// The other half of this partial class is lost; the six-field constructor its ConvertFromCsv
    /// calls is written from the (pre, post) constructor beside it: the post-pass counts stay -1.
    /// </summary>
    internal partial class SiteCollectionMetrics
    {
        public SiteCollectionMetrics(bool hasBreakInheritance, bool shareByLinkEnabled, int anonymousSharingSitesCount,
            int sitesCount, int emptyGroupsCount, int groupsCount)
            : this(hasBreakInheritance, shareByLinkEnabled, anonymousSharingSitesCount, sitesCount, emptyGroupsCount,
                groupsCount, -1, -1, -1)
        {
        }
    }
}
