namespace Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection
{
    /// <summary>
    /// The other half of this partial class is lost; its shorter constructor (the pre-pass counts
    /// alone, called by MetricConverter) is written from the (pre, post) constructor beside it: the
    /// three post-pass counts stay at -1, which IsCompleted reports as not completed.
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
