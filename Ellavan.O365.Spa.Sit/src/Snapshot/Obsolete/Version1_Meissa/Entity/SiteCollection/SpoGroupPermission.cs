/*
 * Holds one group permission row, a level id, a group id and an object id, and converts it to and
 * from a three-field CSV line in that order.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.SiteCollection
{
    class SpoGroupPermission
    {
        public SpoGroupPermission(int levelId, int spoGroupId, int spoObjectId)
        {
            LevelId = levelId;
            SpoGroupId = spoGroupId;
            SpoObjectId = spoObjectId;
        }

        public int LevelId { get; }
        public int SpoGroupId { get; }
        public int SpoObjectId { get; }

        public static string ConvertToCsv(SpoGroupPermission entry)
        {
            // This index order is the format ConvertFromCsv relies on: level, group, object. All
            // three are ints, so a reordering on one side would still parse but would assign ids
            // to the wrong properties.
            string[] parts = new string[]
            {
                entry.LevelId.ToString(),
                entry.SpoGroupId.ToString(),
                entry.SpoObjectId.ToString(),
            };

            return CsvHelper.Join(parts);
        }

        public static SpoGroupPermission ConvertFromCsv(string content)
        {
            string[] parts = CsvHelper.Split(content, numberOfParts: 3);

            return new SpoGroupPermission(levelId: int.Parse(parts[0]), spoGroupId: int.Parse(parts[1]), spoObjectId: int.Parse(parts[2]));
        }
    }
}
