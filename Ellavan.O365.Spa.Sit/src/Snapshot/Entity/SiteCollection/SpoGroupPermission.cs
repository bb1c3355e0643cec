/*
 * Ties a level id, a group id and an object id together as three integers. It converts that triple
 * to and from a three-column CSV row ordered LevelId, GroupId, ID.
 */
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection
{
    class SpoGroupPermission
    {
        readonly int _levelId; // {LevelId}
        readonly int _spoGroupId; // {GroupId}
        /// <summary>
        /// Tagged {ID} in capitals, unlike the {Id} tag used by the membership types, so the header
        /// text differs accordingly.
        /// </summary>
        readonly int _spoObjectId; // {ID}

        static readonly string _header =
            CsvHelper.Join(new[] { @"{LevelId}", @"{GroupId}", @"{ID}" });

        public int LevelId
        {
            get
            {
                return _levelId;
            }
        }

        public int SpoGroupId
        {
            get
            {
                return _spoGroupId;
            }
        }

        public int SpoObjectId
        {
            get
            {
                return _spoObjectId;
            }
        }

        /// <summary>
        /// The parameters come in the same order as the CSV columns, which lets ConvertFromCsv pass
        /// its parsed values straight through.
        /// </summary>
        public SpoGroupPermission(int levelId, int spoGroupId, int spoObjectId)
        {
            _levelId = levelId;
            _spoGroupId = spoGroupId;
            _spoObjectId = spoObjectId;
        }

        /// <summary>
        /// Writes the three ids in header order. A null target throws NullReferenceException.
        /// </summary>
        public static string ConvertToCsv(SpoGroupPermission target)
        {
            int itemInt;
            string[] csvFields = new string[3];
            csvFields[0] = (itemInt = target.LevelId).ToString();
            csvFields[1] = (itemInt = target.SpoGroupId).ToString();
            csvFields[2] = (itemInt = target.SpoObjectId).ToString();

            return CsvHelper.Join(csvFields);
        }

        /// <summary>
        /// Parses by position only, so a row with the level and group swapped still parses and
        /// yields a permission with those ids exchanged. A non-numeric field makes int.Parse throw.
        /// </summary>
        public static SpoGroupPermission ConvertFromCsv(string csv)
        {
            var csvFields = CsvHelper.Split(csv, 3);
            int levelId= int.Parse(csvFields[0]);
            int spoGroupId = int.Parse(csvFields[1]);
            int spoObjectId = int.Parse(csvFields[2]);

            return new SpoGroupPermission(levelId, spoGroupId, spoObjectId);
        }

        public static string Header
        {
            get { return _header; }
        }
    }
}
