/*
 * Links a permission level id, a principal id and an object id, and converts the three to and from
 * a CSV line in the order LevelId, PrincipalId, SpoObjectId.
 */
using static Ellavan.Spa.Common.CsvHelper;

namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection
{
    /// <summary>
    /// Many-to-many relation entity between principal and object with additional metadata
    /// </summary>
    internal class PrincipalPermission
    {
        private readonly int levelId;

        private readonly int principalId;

        private readonly int spoObjectId;

        /// <summary>
        /// The third argument, itemId, is stored as SpoObjectId, so callers must pass the object id
        /// last.
        /// </summary>
        public PrincipalPermission(int levelId, int principalId, int itemId)
        {
            this.levelId = levelId;
            this.principalId = principalId;
            this.spoObjectId = itemId;
        }

        public int LevelId => levelId;

        public int PrincipalId => principalId;

        public int SpoObjectId => spoObjectId;

        private static readonly string csvHeader;

        static PrincipalPermission()
        {
            csvHeader = Ellavan.Spa.Common.CsvHelper.Join(new string[]
            {
                nameof(LevelId),
                nameof(PrincipalId),
                nameof(SpoObjectId)
            });
        }

        public static string ConvertToCsv(PrincipalPermission instance)
        {
            string[] args = new string[3];
            args[0] = instance.LevelId.ToString();
            args[1] = instance.PrincipalId.ToString();
            args[2] = instance.SpoObjectId.ToString();

            return Ellavan.Spa.Common.CsvHelper.Join(args);
        }

        /// <summary>
        /// Reads fields by position in the order ConvertToCsv writes them. For example, "2", "9"
        /// and "40" give LevelId 2, PrincipalId 9 and SpoObjectId 40. int.Parse throws on
        /// non-numeric text.
        /// </summary>
        public static PrincipalPermission ConvertFromCsv(string csv)
        {
            string[] data = Ellavan.Spa.Common.CsvHelper.Split(csv, 3);

            return new PrincipalPermission(int.Parse(data[0]), int.Parse(data[1]), int.Parse(data[2]));
        }

        public static string Header => csvHeader;
    }
}
