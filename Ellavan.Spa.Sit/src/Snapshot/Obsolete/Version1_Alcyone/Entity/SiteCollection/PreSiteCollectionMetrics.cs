/*
 * Holds two flags and four counts and round-trips them through a six-field CSV line. The flags
 * come first, written by bool.ToString as "True" or "False". They are followed by the
 * anonymous-sharing sites, sites, empty groups and groups counts. Nothing here relates the counts
 * to each other, so an empty-groups count larger than the groups count is stored and read back
 * unchanged.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.SiteCollection
{
    internal class PreSiteCollectionMetrics
    {
        private readonly bool _hasBreakInheritance;
        private readonly bool _shareByLinkEnabled;
        private readonly int _anonymousSharingSitesCount;
        private readonly int _sitesCount;
        private readonly int _emptyGroupsCount;
        private readonly int _groupsCount;

        public PreSiteCollectionMetrics(bool hasBreakInheritance, bool shareByLinkEnabled,
            int anonymousSharingSitesCount, int sitesCount, int emptyGroupsCount, int groupsCount)
        {
            _hasBreakInheritance = hasBreakInheritance;
            _shareByLinkEnabled = shareByLinkEnabled;
            _anonymousSharingSitesCount = anonymousSharingSitesCount;
            _sitesCount = sitesCount;
            _emptyGroupsCount = emptyGroupsCount;
            _groupsCount = groupsCount;
        }

        public bool HasBreakInheritance { get { return _hasBreakInheritance; } }
        public bool ShareByLinkEnabled { get { return _shareByLinkEnabled; } }
        public int AnonymousSharingSitesCount { get { return _anonymousSharingSitesCount; } }
        public int SitesCount { get { return _sitesCount; } }
        public int EmptyGroupsCount { get { return _emptyGroupsCount; } }
        public int GroupsCount { get { return _groupsCount; } }

        public static string ConvertToCsv(PreSiteCollectionMetrics value)
        {
            // Writes the flags and then the counts. ConvertFromCsv reads values[0] and values[1]
            // as the flags, so reordering here without changing it there would make bool.Parse
            // fail on a number.
            return CsvHelper.Join(value.HasBreakInheritance.ToString(), value.ShareByLinkEnabled.ToString(),
                value.AnonymousSharingSitesCount.ToString(), value.SitesCount.ToString(), value.EmptyGroupsCount.ToString(), value.GroupsCount.ToString());
        }

        public static PreSiteCollectionMetrics ConvertFromCsv(string value)
        {
            // _hasBreakInheritance, _shareByLinkEnabled, _anonymousSharingSitesCount, _sitesCount, _emptyGroupsCount, _groupsCount
            var values = CsvHelper.Split(value, 6);
            // bool.Parse accepts "True" or "False" in any letter case and throws on anything else,
            // such as "1". The four counts go through int.Parse.
            return new PreSiteCollectionMetrics(bool.Parse(values[0]), bool.Parse(values[1]),
                int.Parse(values[2]), int.Parse(values[3]), int.Parse(values[4]), int.Parse(values[5]));
        }
    }
}
