/*
 * Holds a grant of a permission level to a group on an object as three integer ids, and converts
 * it to and from a CSV row. Both ConvertToCsv and ConvertFromCsv use the order level, group,
 * object, and ConvertFromCsv reads the fields by position.
 */
using System;


using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.SiteCollection
{
    internal class SpoGroupPermission
    {
        public SpoGroupPermission(int levelId, int spoGroupId, int spoObjectId)
        {
            this.LevelId = levelId;
            this.SpoGroupId = spoGroupId;
            this.SpoObjectId = spoObjectId;
        }

        public int LevelId { get; }
        public int SpoGroupId { get; }
        public int SpoObjectId { get; }

        public static string ConvertToCsv(SpoGroupPermission instance)
        {
            string[] forCsv =
            {
                instance.LevelId.ToString(),
                instance.SpoGroupId.ToString(),
                instance.SpoObjectId.ToString()
            };

            return CsvHelper.Join(forCsv);
        }

        public static SpoGroupPermission ConvertFromCsv(string instance)
        {
            // Three fields are requested, matching the three values written by ConvertToCsv.
            var items = CsvHelper.Split(instance, totalItems: 3);
            return new SpoGroupPermission(
                int.Parse(items[0]),
                int.Parse(items[1]),
                int.Parse(items[2]));
        }
    }
}
