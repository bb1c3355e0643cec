/*
 * Holds an immutable triple of a level id, a group id and an object id, and converts it to and
 * from a three-column CSV line whose order matches Header.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.SiteCollection
{
    class SpoGroupPermission
    {
        private readonly int levelId;
        private readonly int spoGroupId;
        private readonly int spoObjectId;

        public SpoGroupPermission(int levelId, int spoGroupId, int spoObjectId)
        {
            this.levelId = levelId;
            this.spoGroupId = spoGroupId;
            this.spoObjectId = spoObjectId;
        }

        static readonly string header = Ellavan.Spa.Common.CsvHelper.Join("LevelId", "SpoGroupId", "SpoObjectId");

        public int LevelId => levelId;

        public int SpoGroupId => spoGroupId;

        public int SpoObjectId => spoObjectId;

        public static string ConvertToCsv(SpoGroupPermission model)
        {
            return Ellavan.Spa.Common.CsvHelper.Join(
                model.LevelId.ToString(),
                model.SpoGroupId.ToString(),
                model.SpoObjectId.ToString());
        }

        /// <summary>
        /// Reads the columns by position, so the first becomes LevelId, the second SpoGroupId and
        /// the third SpoObjectId; every column must parse as an integer.
        /// </summary>
        public static SpoGroupPermission ConvertFromCsv(string text)
        {
            var items = Ellavan.Spa.Common.CsvHelper.Split(text, 3);
            return new SpoGroupPermission(int.Parse(items[0]), int.Parse(items[1]), int.Parse(items[2]));
        }

        public static string Header => header;
    }
}
