// Current snapshot entity, joined from its Obsolete/Version1_Alcyone copy (same fields and CSV form).
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection
{
    /// <summary>
    /// Counts written as plain integers; the field order in ConvertToCsv must match the order read
    /// in ConvertFromCsv.
    /// </summary>
    internal class PostSiteCollectionMetrics
    {
        private readonly int _listItemsCount;
        private readonly int _documentsCount;
        private readonly int _everyoneSharedObjectsCount;

        public PostSiteCollectionMetrics(int listItemsCount, int documentsCount, int everyoneSharedObjectsCount)
        {
            _listItemsCount = listItemsCount;
            _documentsCount = documentsCount;
            _everyoneSharedObjectsCount = everyoneSharedObjectsCount;
        }

        public int ListItemsCount { get { return _listItemsCount; } }
        public int DocumentsCount { get { return _documentsCount; } }
        public int EveryoneSharedObjectsCount { get { return _everyoneSharedObjectsCount; } }

        public static string ConvertToCsv(PostSiteCollectionMetrics value)
        {
            return CsvHelper.Join(value.ListItemsCount.ToString(), value.DocumentsCount.ToString(), value.EveryoneSharedObjectsCount.ToString());
        }

        public static PostSiteCollectionMetrics ConvertFromCsv(string value)
        {
            // _listItemsCount, _documentsCount, _everyoneSharedObjectsCount
            var values = CsvHelper.Split(value, 3);
            // A count outside the int range, or an empty field, makes int.Parse throw and the
            // whole line fails to load.
            return new PostSiteCollectionMetrics(int.Parse(values[0]), int.Parse(values[1]), int.Parse(values[2]));
        }
    }
}
